/*
 * Checks the clock dial that the plugin adds to the large map image when Minimap.Update runs. Each
 * test loads the plugin through Chainloader, sets EnvMan's time of day and opens the large map. It
 * then reads the dial back as the map's "bf_clock" child. Console output is captured so that
 * logged warnings can be counted.
 */
using Belvodex;
using Belvodex.Hot;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;

// Clock's state and Harmony's patches are process-wide, so these stay in one class and each test undoes what it changed.
public class ClockTests : IDisposable {
    readonly Minimap minimap = new GameObject("Minimap").AddComponent<Minimap>();
    readonly StringWriter console = new();
    /// <summary>
    /// Kept so that Dispose can restore the real console after the constructor redirects it.
    /// </summary>
    readonly TextWriter output = Console.Out;
    readonly GraphicsDeviceType device = SystemInfo.graphicsDeviceType;

    public ClockTests() => Console.SetOut(console);

    public void Dispose() {
        Clock.Unload();
        new Harmony(MapClockPlugin.Id).UnpatchAll(MapClockPlugin.Id);
        SystemInfo.graphicsDeviceType = device;
        EnvMan.instance = null;
        ZRoutedRpc.instance = null;
        Console.SetOut(output);
    }

    // Starts the plugin as the loader does, with the large map open at the given fraction of the day.
    RawImage Start(float fraction = 0.5f) {
        // Each load adds Harmony patches, which is why Dispose unpatches everything under the
        // plugin's id.
        Chainloader.Load(typeof(MapClockPlugin).Assembly);
        var env = EnvMan.instance = new EnvMan();
        // A fraction of 0.5 puts the total seconds at half of one day's length.
        env.m_totalSeconds = fraction * env.m_dayLengthSec;
        minimap.m_mode = Minimap.MapMode.Large;
        return minimap.m_mapImageLarge = NewMap();
    }

    /// <summary>
    /// The RectTransform is needed because Graphic.rectTransform casts the transform, and a plain
    /// Transform would make that cast throw.
    /// </summary>
    static RawImage NewMap() => new GameObject("map", typeof(RectTransform)).AddComponent<RawImage>();

    static RectTransform? Dial(RawImage map) => (RectTransform?)map.rectTransform.Find("bf_clock");

    [Fact]
    public void ClientStartPutsTheDialAtTheMapsTopLeft() {
        var map = Start();
        minimap.Update();
        var dial = Dial(map)!;
        Assert.Equal(new Vector2(0, 1), dial.anchorMin);
        Assert.Equal(new Vector2(30, -30), dial.anchoredPosition);
        Assert.Equal(new Vector2(88, 88), dial.sizeDelta);
        Assert.False(dial.gameObject.components.OfType<Image>().Single().raycastTarget);
        // The expected angle is compared to three decimal places, and a fraction of 0.5 gives
        // -126.
        Assert.Equal(-126f, dial.Find("hand")!.localEulerAngles.z, 3);
    }

    [Theory]
    [InlineData(0f, -306f)]
    [InlineData(0.25f, 0f)]
    [InlineData(0.75f, -252f)]
    public void TheHandTurnsOncePerDayFromDawn(float fraction, float angle) {
        var map = Start(fraction);
        minimap.Update();
        Assert.Equal(angle, Dial(map)!.Find("hand")!.localEulerAngles.z, 3);
    }

    [Fact]
    public void NoDialUnlessLargeAndADestroyedDialIsBuiltAgain() {
        var map = Start();
        minimap.m_mode = Minimap.MapMode.Small;
        minimap.Update();
        Assert.Null(Dial(map));
        minimap.m_mode = Minimap.MapMode.Large;
        minimap.Update();
        // In the stub, destroying the map also destroys its dial child, so the next Update has to
        // build a fresh dial on the new image.
        UnityEngine.Object.Destroy(map.gameObject);
        var next = minimap.m_mapImageLarge = NewMap();
        minimap.Update();
        Assert.NotNull(Dial(next));
    }

    [Fact]
    public void AnUnreadablePngWarnsOnceUntilUnload() {
        var file = Path.Combine(AppContext.BaseDirectory, "clock/hand.png");
        var png = File.ReadAllBytes(file);
        // The file is overwritten so that loading the hand fails, and the finally block restores
        // it even when an assert throws, since other tests read it.
        File.WriteAllText(file, "not a png");
        try {
            var map = Start();
            minimap.Update();
            minimap.Update();
            // Two Updates but exactly one matching line, so the warning is not repeated on every
            // frame.
            Assert.Single(console.ToString().Split('\n'), line => line.StartsWith("[Warning:Map Clock] clock: no dial"));
            Assert.Null(Dial(map));
        } finally {
            File.WriteAllBytes(file, png);
        }
        Clock.Unload();
        var again = Start();
        minimap.Update();
        Assert.NotNull(Dial(again));
    }

    [Fact]
    public void UnloadDestroysTheDialAndItsHand() {
        var map = Start();
        minimap.Update();
        var dial = Dial(map)!;
        var hand = dial.Find("hand")!;
        Clock.Unload();
        // The overloaded == treats destroyed objects as null, while Assert.Null checks only the
        // reference and would still see the objects.
        Assert.True(dial == null && hand == null);
        Assert.Null(Dial(map));
    }

    [Fact]
    public void ADedicatedServerPatchesNothing() {
        SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null;
        Start();
        var update = AccessTools.Method(typeof(Minimap), nameof(Minimap.Update));
        // GetPatchInfo gives null for a method that was never patched, so the ?? turns that into
        // an empty list of owners.
        Assert.Empty(Harmony.GetPatchInfo(update)?.Owners ?? Enumerable.Empty<string>());
    }

    [Fact]
    public void UnregisterRpcRemovesOnlyTheNamedOnes() {
        var host = new HotHost(new ManualLogSource("test"), new Harmony("test"), "0");
        // Called while ZRoutedRpc.instance is null, so this call must not throw.
        host.UnregisterRpc(new[] { "a" });
        ZRoutedRpc.instance = new ZRoutedRpc();
        ZRoutedRpc.instance.Register("a", () => { });
        ZRoutedRpc.instance.Register("b", () => { });
        host.UnregisterRpc(new[] { "a" });
        // The functions are keyed by the stable hash of each name, so only b's hash may remain.
        Assert.Equal(new[] { "b".GetStableHashCode() }, ZRoutedRpc.instance.m_functions.Keys);
    }
}

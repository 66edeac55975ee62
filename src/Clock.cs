using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Belvodex.Hot;

namespace Belvodex {
/// <summary>
/// Draws a 24-hour clock over the large map. It is built the first time the large map is open and
/// stays until Unload.
/// </summary>
public static class Clock {
    const string Name = "bf_clock";
    const string DialFile = "clock/dial.png";
    const string HandFile = "clock/hand.png";

    const float Size = 88f;
    const float Margin = 30f;

    // Where the hand points at dawn and at dusk, as fractions of a full turn.
    const float Morning = 0.15f;
    const float Evening = 0.85f;
    // The share of a turn the hand sweeps while the sun is up.
    const float Day = Evening - Morning;

    static HotHost? host;
    static GameObject? dial;
    static RectTransform? hand;
    // Set when building the dial fails, so it is not tried again until Unload.
    static bool failed;
    static readonly List<Sprite> sprites = new List<Sprite>();

    /// <summary>
    /// Hooks Minimap.Update, so the hand is refreshed every frame that the minimap updates.
    /// </summary>
    public static void Load(HotHost from) {
        host = from;
        host.Harmony.Patch(
            AccessTools.Method(typeof(Minimap), nameof(Minimap.Update)),
            postfix: new(typeof(Clock), nameof(Tick))
        );
    }

    public static void Unload() {
        // Destroying the dial also removes the hand, which is its child.
        if (dial is not null) UnityEngine.Object.Destroy(dial);
        foreach (var sprite in sprites) {
            // Sprite.Create does not own its texture, so each texture is destroyed separately.
            UnityEngine.Object.Destroy(sprite.texture);
            UnityEngine.Object.Destroy(sprite);
        }
        sprites.Clear();
        dial = null;
        hand = null;
        // Clearing the flag lets the next load try to build the dial again.
        failed = false;
        host = null;
    }

    static void Tick(Minimap __instance) {
        // Unity's == treats destroyed objects as null. If the dial is destroyed with the map, the
        // next tick builds it again.
        if (host == null || failed || EnvMan.instance == null) return;
        if (__instance.m_mode != Minimap.MapMode.Large || __instance.m_mapImageLarge == null) return;

        if (dial == null) {
            try {
                // Picture throws if a PNG cannot be read. The failure is caught here, and Tick
                // stops trying.
                Build(__instance.m_mapImageLarge.rectTransform);
            } catch (Exception e) {
                failed = true;
                host.Log.LogWarning($"clock: no dial on the big map: {e.Message}");
                return;
            }
        }

        // Clockwise, a full turn per day, with the hand at its starting angle at dawn.
        hand!.localEulerAngles = new Vector3(0, 0, -360f * Turn(EnvMan.instance.GetDayFraction()));
    }

    // One turn per day: the half of the day the sun is up takes Day of the
    // turn, so the hand sweeps faster while the sun is up.
    static float Turn(float fraction) {
        // Maps the day fraction, where 0.25 is dawn and 0.75 is dusk, onto the dial. It then
        // shifts the result so that dawn reads 0. For example, noon (0.5) gives 0.5 - 0.15 = 0.35
        // of a turn, and midnight (0) gives 0.85.
        float at;
        if (fraction < 0.25f) at = fraction / 0.25f * Morning;
        else if (fraction <= 0.75f) at = Morning + ((fraction - 0.25f) / 0.5f) * Day;
        else at = Evening + ((fraction - 0.75f) / 0.25f) * (1f - Evening);
        // Repeat wraps the negative pre-dawn values into the range 0 to 1.
        return Mathf.Repeat(at - Morning, 1f);
    }

    static GameObject Layer(string name, RectTransform parent, Sprite sprite) {
        GameObject go = new GameObject(name, typeof(RectTransform)) {
            layer = parent.gameObject.layer,
        };
        go.transform.SetParent(parent, false);
        var image = go.AddComponent<Image>();
        image.sprite = sprite;
        // Lets clicks pass through to the map underneath.
        image.raycastTarget = false;
        return go;
    }

    static void Build(RectTransform map) {
        var dialSprite = Picture(DialFile);
        var handSprite = Picture(HandFile);

        dial = Layer(Name, map, dialSprite);
        var dialRect = (RectTransform)dial.transform;
        // Anchors and pivots the dial at the map's top-left corner. The negative y moves it down
        // by Margin.
        dialRect.anchorMin = dialRect.anchorMax = dialRect.pivot = new Vector2(0f, 1f);
        dialRect.anchoredPosition = new Vector2(Margin, -Margin);
        dialRect.sizeDelta = new Vector2(Size, Size);

        hand = (RectTransform)Layer("hand", dialRect, handSprite).transform;
        // The hand stretches to fill the dial, so it turns about the dial's centre.
        hand.anchorMin = Vector2.zero;
        hand.anchorMax = Vector2.one;
        hand.offsetMin = hand.offsetMax = Vector2.zero;
        host!.Log.LogInfo("clock: the dial is on the big map");
    }

    // A bundled PNG into a sprite.
    static Sprite Picture(string file) {
        // The 2×2 size is replaced by LoadImage. The width and height are read only after loading.
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
        // Passing true marks the texture as not readable once it has been uploaded.
        // LoadImage returns false for data that is not a PNG, and Picture throws then.
        if (!ImageConversion.LoadImage(texture, host!.ReadAsset(file), true))
            throw new InvalidOperationException($"{file} is not a PNG");
        var sprite = Sprite.Create(
            texture,
            new Rect(0, 0, texture.width, texture.height),
            new Vector2(0.5f, 0.5f)
        );
        // Records each sprite, even from a half-finished Build, so that Unload frees it.
        sprites.Add(sprite);
        return sprite;
    }
}
}

// A stand-in for the game's classes that src/ calls: the map, the world's time and the RPC registry. Not the real game.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class Minimap : MonoBehaviour {
    public enum MapMode { None, Small, Large }
    public MapMode m_mode;
    public RawImage? m_mapImageLarge;

    // Run once a frame; the plugin patches it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() { }
}

public class EnvMan {
    public static EnvMan? instance;
    public double m_totalSeconds;
    public double m_dayLengthSec = 1200;
    public float GetDayFraction() => (float)(m_totalSeconds % m_dayLengthSec / m_dayLengthSec);
}

public class ZRoutedRpc {
    public static ZRoutedRpc? instance;
    public readonly Dictionary<int, Action> m_functions = new();
    public void Register(string name, Action f) => m_functions.Add(name.GetStableHashCode(), f);
}

public static class StableHash {
    // FNV-1a: the same on every run and machine, unlike string.GetHashCode.
    public static int GetStableHashCode(this string text) {
        uint hash = 2166136261;
        foreach (char c in text) hash = (hash ^ c) * 16777619;
        return (int)hash;
    }
}

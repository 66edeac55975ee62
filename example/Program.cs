// The start: does the loader's and the game's part on the stand-ins in stubs/, one frame for each hour given.
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.UI;

Chainloader.Load(typeof(Belvodex.MapClockPlugin).Assembly);
var minimap = new GameObject("Minimap").AddComponent<Minimap>();
var map = minimap.m_mapImageLarge = new GameObject("map", typeof(RectTransform)).AddComponent<RawImage>();
minimap.m_mode = Minimap.MapMode.Large;
var env = EnvMan.instance = new EnvMan();
foreach (var arg in args.Where(arg => arg != "-nographics")) {
    var hour = double.Parse(arg);
    env.m_totalSeconds = hour / 24 * env.m_dayLengthSec;
    minimap.Update();
    var dial = (RectTransform?)map.rectTransform.Find("bf_clock");
    Console.WriteLine(dial == null ? $"{hour}h: no clock" :
        $"{hour}h: dial at ({dial.anchoredPosition.x}, {dial.anchoredPosition.y}), {dial.sizeDelta.x}x{dial.sizeDelta.y}; hand at {dial.Find("hand")!.localEulerAngles.z:0.##}°");
}

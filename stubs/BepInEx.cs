// A stand-in for BepInEx, the plugin loader: the members that src/ calls, and a loader call. Not the real BepInEx.
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
    public class BepInPlugin : Attribute {
        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;
        public string Name { get; }
    }

    public class BaseUnityPlugin : MonoBehaviour {
        protected ManualLogSource Logger { get; }
        protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()!.Name);
    }
}

namespace BepInEx.Logging {
    public class ManualLogSource {
        readonly string source;
        public ManualLogSource(string source) => this.source = source;
        public void LogInfo(object data) => Console.WriteLine($"[Info:{source}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{source}] {data}");
    }
}

namespace BepInEx.Bootstrap {
    public static class Chainloader {
        // Adds each [BepInPlugin] type of the assembly to a manager object, so that its Awake runs.
        public static void Load(Assembly assembly) {
            var manager = new GameObject("BepInEx_Manager");
            foreach (var type in assembly.GetTypes().Where(type => type.IsDefined(typeof(BepInPlugin))))
                manager.AddComponent(type);
        }
    }
}

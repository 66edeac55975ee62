using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace Belvodex.Hot {
    /// <summary>
    /// What the hot files see of BepInEx: logging, Harmony, the version and
    /// the folder the addon was loaded from.
    /// </summary>
    public sealed class HotHost {
        /// <summary>
        /// Only this assembly creates hosts. Add-ons receive one.
        /// </summary>
        internal HotHost(ManualLogSource log, Harmony harmony, string version) {
            Log = log;
            Harmony = harmony;
            Version = version;
        }

        public ManualLogSource Log { get; }
        public Harmony Harmony { get; }
        public string Version { get; }

        // A dedicated server starts no graphics device.
        public bool IsDedicatedServer =>
            SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null;

        // Reads a file from the folder the addon's dll was loaded from.
        public byte[] ReadAsset(string relative) => File.ReadAllBytes(
            Path.Combine(
                Path.GetDirectoryName(typeof(HotHost).Assembly.Location),
                relative
            )
        );

        /// <summary>
        /// Delists an addon's RPCs from the routed-rpc registry, by the stable
        /// hash of each name.
        /// </summary>
        public void UnregisterRpc(IEnumerable<string> names) {
            // Does nothing when no routed-RPC instance exists.
            if (ZRoutedRpc.instance == null) return;
            foreach (var name in names) {
                // The key is the stable hash of the name, so removal uses the same hash that
                // registration used.
                ZRoutedRpc.instance.m_functions.Remove(name.GetStableHashCode());
            }
        }
    }
}

namespace System.Runtime.CompilerServices {
    /// <summary>
    /// The runtime recognises this attribute by its name. Each use names one assembly whose
    /// non-public members this assembly may access.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute {
        public IgnoresAccessChecksToAttribute(string assemblyName) { }
    }
}

using BepInEx;
using HarmonyLib;
using Belvodex.Hot;

namespace Belvodex {
    /// <summary>
    /// An analogue day-night clock for the big map. This puts a hand over the
    /// dial and turns it with `EnvMan.GetDayFraction`.
    ///
    /// Client only.
    /// </summary>
    [BepInPlugin(Id, "Map Clock", Version)]
    public class MapClockPlugin : BaseUnityPlugin {
        /// <summary>
        /// The id and version, also given to the BepInPlugin attribute.
        /// </summary>
        public const string Id = "jdoe.mapclock";
        public const string Version = "0.1.0";

        void Awake() {
            var host = new HotHost(Logger, new Harmony(Id), Version);
            // Returns before anything is patched, so a server never runs the clock.
            if (host.IsDedicatedServer) return;
            Clock.Load(host);
        }
    }
}

/*
 * Patches the game only when its assembly matches one known build, and undoes everything on
 * failure or destroy.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using SuperFantasyKingdom.Buildings;

namespace MineshaftUpgrades
{
    [BepInPlugin(Id, "Mineshaft Upgrades", "0.1.9")]
    public sealed class Plugin : BaseUnityPlugin
    {
        internal const string Id = "calsatro.sfk.mineshaftupgrades";
        static readonly Guid SupportedBuild = new Guid("da6b1cd7-6dac-4d65-8647-db23f22f811b");

        Harmony harmony;

        internal static Plugin Instance { get; private set; }

        void Awake()
        {
            // The game's module version id must equal SupportedBuild; any other build gets only a
            // warning, with no art loaded and Instance left null.
            if (typeof(BuildingVein).Module.ModuleVersionId != SupportedBuild)
            {
                Logger.LogWarning("Mineshaft Upgrades requires the verified Super Fantasy Kingdom 0.8.070 assembly.");
                return;
            }

            try
            {
                MineArt.Load();
                harmony = new Harmony(Id);
                harmony.PatchAll(typeof(Plugin).Assembly);
                // Instance is set last so Mines.CanUse stays false unless loading and patching
                // both succeeded.
                Instance = this;
            }
            catch (Exception error)
            {
                // Undoes whatever part already ran.
                harmony?.UnpatchAll(Id);
                MineArt.Unload();
                Logger.LogError(error);
            }
        }

        internal void Warn(Exception error)
        {
            Logger.LogWarning(error);
        }

        void OnDestroy()
        {
            // Clearing Instance first stops new panels and purchases before the patches and art
            // are removed.
            Instance = null;
            harmony?.UnpatchAll(Id);
            OozeProduction.Clear();
            MineArt.Unload();
        }
    }
}

/*
 * Applies a mine's rank to the game's production. RestoreMineTier reads the saved rank back from
 * the queue and reapplies storage and art. MineWorkDuration scales stone and gold work time, and
 * OozeProduction adds the morning yield of unconnected Ooze pools. LinkOozePool and UnlinkOozePool
 * keep a map from pools to washhouses, which ConnectedOozeDuration uses to shorten a washhouse
 * cycle by the best linked rank.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using SuperFantasyKingdom;
using SuperFantasyKingdom.Buildings;
using UnityEngine;

namespace MineshaftUpgrades
{
    [HarmonyPatch(typeof(BuildingResource), "SetQueue", typeof(List<int>))]
    static class RestoreMineTier
    {
        static void Postfix(BuildingResource __instance, List<int> queue)
        {
            if (!(__instance is BuildingVein mine) || Mines.Kind(mine) == Site.None)
            {
                return;
            }

            MineState state = Mines.State(mine);
            // Restore runs before Apply so that storage and art follow the loaded rank.
            state.Tier.Restore(queue);
            state.Apply(mine);
        }
    }

    /// <summary>
    /// Shortens the work time of upgraded stone and gold mines.
    /// </summary>
    [HarmonyPatch(typeof(BuildingVein), "GetWorkTimeMultiplier", new Type[0])]
    static class MineWorkDuration
    {
        static void Postfix(BuildingVein __instance, ref float __result)
        {
            Site site = Mines.Kind(__instance);

            if (site == Site.Stone || site == Site.Gold)
            {
                // The factor multiplies the game's own result, so other changes to the multiplier
                // are kept.
                __result *= Tier.DurationFactor(Mines.State(__instance).Tier.Level);
            }
        }
    }

    /// <summary>Adds the rank's morning yield to an unconnected Ooze pool.</summary>
    [HarmonyPatch(typeof(BuildingVeinGenerateMorning), "OnMorningStart", typeof(int))]
    static class OozeProduction
    {
        static void Postfix(BuildingVeinGenerateMorning __instance, int obj)
        {
            if (Mines.Kind(__instance) != Site.Ooze || __instance.IsUpgraded())
            {
                return;
            }

            ResourceStorage storage = __instance.GetStorage();
            Tier tier = Mines.State(__instance).Tier;
            // Free mushroom space is passed with the morning's argument to ClaimMorningBonus,
            // which returns how many units to make.
            int space = storage.SpaceForResource(ResourceType.Mushrooms, false);
            int pending = tier.ClaimMorningBonus(obj, space);

            for (int count = 0; count < pending; count++)
            {
                // Each unit becomes a one-unit packet with its own carry job; a null packet gets
                // no job.
                ResourcePacket packet = __instance.GenerateResource(
                    ResourceType.Mushrooms, __instance.transform.position, 1, false);

                if (packet != null)
                {
                    JobManager.Instance.RegisterCarryJob(
                        __instance, packet, null);
                }
            }
        }

        /// <summary>
        /// Maps each pool to the washhouse it was last connected to; entries go when the pool is
        /// destroyed or the plugin unloads.
        /// </summary>
        static readonly Dictionary<BuildingVeinGenerateMorning, BuildingCity> Links =
            new Dictionary<BuildingVeinGenerateMorning, BuildingCity>();

        /// <summary>
        /// Remembers the Mushroom washhouse a pool is connected to.
        /// </summary>
        internal static void Remember(BuildingVeinGenerateMorning pool, BuildingCity target)
        {
            // Only Ooze pools linked to a Mushroom washhouse of the generating type are stored;
            // any other target leaves an existing entry unchanged.
            if (target != null && Mines.Kind(pool) == Site.Ooze &&
                target is BuildingGeneratingg &&
                target.GetBuildingType() == BuildingType.Washhouse &&
                target.GetResource() == ResourceType.Mushrooms)
            {
                Links[pool] = target;
            }
        }

        internal static void Forget(BuildingVeinGenerateMorning pool)
        {
            Links.Remove(pool);
        }

        internal static void Clear()
        {
            Links.Clear();
        }

        /// <summary>
        /// Finds the highest rank among live, upgraded pools connected to
        /// the given washhouse.
        /// </summary>
        internal static int LinkedLevel(BuildingGeneratingg target)
        {
            // Starts at 1 so an unlinked washhouse gets the rank-1 factor; for example, linked
            // pools at ranks 2 and 4 give 4.
            int best = 1;

            foreach (KeyValuePair<BuildingVeinGenerateMorning, BuildingCity> pair in Links)
            {
                BuildingVeinGenerateMorning pool = pair.Key;

                // Pools that are destroyed, disabled, disconnected or being removed are skipped
                // even while they stay in the map.
                if (pair.Value == target && pool != null &&
                    pool.isActiveAndEnabled && pool.IsUpgraded() &&
                    !pool.ShouldRemove())
                {
                    best = Math.Max(best, Mines.State(pool).Tier.Level);
                }
            }

            return best;
        }
    }

    [HarmonyPatch(typeof(BuildingVeinGenerateMorning), "Upgrade", typeof(int), typeof(bool))]
    static class LinkOozePool
    {
        /// <summary>
        /// Harmony fills ___m_Target with the instance's private m_Target field.
        /// </summary>
        static void Postfix(BuildingVeinGenerateMorning __instance,
                            BuildingCity ___m_Target)
        {
            OozeProduction.Remember(__instance, ___m_Target);
        }
    }

    [HarmonyPatch(typeof(BuildingVeinGenerateMorning), "OnDestroy", new Type[0])]
    static class UnlinkOozePool
    {
        static void Postfix(BuildingVeinGenerateMorning __instance)
        {
            OozeProduction.Forget(__instance);
        }
    }

    /// <summary>
    /// Shortens the washhouse's production cycle by the highest rank of the
    /// pools connected to it.
    /// </summary>
    [HarmonyPatch(typeof(BuildingGeneratingg), "GetGenerationDuration", new Type[0])]
    static class ConnectedOozeDuration
    {
        static void Postfix(BuildingGeneratingg __instance, ref float __result)
        {
            // Only Mushroom washhouses are scaled, with the rank-1 factor when no linked pool
            // qualifies.
            if (__instance.GetBuildingType() == BuildingType.Washhouse &&
                __instance.GetResource() == ResourceType.Mushrooms)
            {
                __result *= Tier.DurationFactor(OozeProduction.LinkedLevel(__instance));
            }
        }
    }
}

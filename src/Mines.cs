/*
 * Recognises the three supported mine kinds, holds each mine's rank state and carries out
 * purchases paid with gold packets. Kind decides from the race, the exact building type, the
 * object name and the resource. TryPurchase checks CanUse and collects payment packets from the
 * race's coin store. It then lets Tier.TryBuy debit them through Debit and has MineState.Apply
 * update Ooze storage and the art. Spendable uses the same packet search to give the panel the
 * coins it can use.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SuperFantasyKingdom;
using SuperFantasyKingdom.Buildings;

namespace MineshaftUpgrades
{
    /// <summary>
    /// None marks buildings the plugin leaves alone.
    /// </summary>
    internal enum Site { None, Stone, Gold, Ooze }

    internal sealed class MineState
    {
        /// <summary>
        /// The pool's capacity before any rank bonus, captured once.
        /// </summary>
        int? nativeOozeCapacity;
        internal Tier Tier { get; } = new Tier();

        internal void Apply(BuildingVein mine)
        {
            Site site = Mines.Kind(mine);

            if (site == Site.Ooze)
            {
                ResourceStorage storage = mine.GetStorage();

                if (storage != null)
                {
                    // Capturing only on first use keeps repeated Apply calls from stacking: a
                    // native 5 gives 7 at rank 3 and 8 at rank 4, not 10.
                    nativeOozeCapacity ??= storage.GetStorageSpace(
                        ResourceType.Mushrooms);
                    storage.SetStorageSpace(ResourceType.Mushrooms,
                        nativeOozeCapacity.Value + Tier.Level - 1);
                }
            }

            // Art has no None entries, so for other buildings MineArt.Apply only restores at rank
            // 1 and otherwise returns.
            MineArt.Apply(mine, site, Tier.Level);
        }
    }

    internal static class Mines
    {
        /// <summary>
        /// Weak keys let a destroyed mine's state be collected along with the mine.
        /// </summary>
        static readonly ConditionalWeakTable<BuildingVein, MineState> States =
            new ConditionalWeakTable<BuildingVein, MineState>();

        internal const ResourceType Currency = ResourceType.Gold;

        internal static Site Kind(BuildingVein mine)
        {
            if (mine == null || RaceManager.Instance == null ||
                mine.GetBuildingType() != BuildingType.Vein)
            {
                return Site.None;
            }

            string name = mine.name;

            // Unity names instantiated copies with a (Clone) suffix; "HumanGoldVein(Clone)" loses
            // those 7 characters and any trailing space to become "HumanGoldVein".
            if (name.EndsWith("(Clone)", StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - 7).TrimEnd();
            }

            switch (RaceManager.Instance.GetRace())
            {
                case Races.Humans:
                    // Exact type checks exclude subclasses, so only plain veins count for humans
                    // and only morning-generating veins for undead.
                    if (mine.GetType() == typeof(BuildingVein))
                    {
                        if (name == "HumanStoneVein" &&
                            mine.GetResource() == ResourceType.Stone)
                        {
                            return Site.Stone;
                        }

                        if (name == "HumanGoldVein" &&
                            mine.GetResource() == ResourceType.GoldOre)
                        {
                            return Site.Gold;
                        }
                    }

                    break;

                case Races.Undead:
                    if (mine.GetType() == typeof(BuildingVeinGenerateMorning) &&
                        name == "UndeadSewageVein" &&
                        mine.GetResource() == ResourceType.Mushrooms)
                    {
                        return Site.Ooze;
                    }

                    break;
            }

            return Site.None;
        }

        internal static MineState State(BuildingVein mine)
        {
            return States.GetValue(mine, _ => new MineState());
        }

        internal static bool CanUse(BuildingVein mine)
        {
            // Plugin.Instance is set only after the art loads and the patches apply, so nothing
            // here runs after a failed start.
            return Plugin.Instance != null && mine != null &&
                   GameManager.Instance != null &&
                   GameManager.Instance.IsGameLoaded() &&
                   mine.isActiveAndEnabled && !mine.ShouldRemove() &&
                   Kind(mine) != Site.None;
        }

        internal static int Spendable()
        {
            // Counts at most Tier.Price(3) packets, so the figure tops out there and is not the
            // full balance.
            return GetPaymentPackets(Tier.Price(3), out _).Count;
        }

        internal static bool TryPurchase(BuildingVein mine, int quotedLevel)
        {
            // Only ranks below the top one can be bought from.
            if (!CanUse(mine) || quotedLevel < 1 || quotedLevel >= Tier.MaxLevel ||
                ResourceManager.Instance == null)
            {
                return false;
            }

            MineState state = State(mine);
            List<ResourcePacket> packets = GetPaymentPackets(Tier.Price(quotedLevel),
                out ResourceStorage storage);

            // TryBuy gets the packet count and a callback that debits a given price through Debit;
            // when it returns false, neither storage nor art changes.
            if (!state.Tier.TryBuy(quotedLevel, packets.Count, price => Debit(storage, packets, price)))
            {
                return false;
            }

            state.Apply(mine);

            // A failure in the game's change notice is only logged, because the coins are already
            // taken and the rank applied.
            try
            {
                ResourceManager.Instance.ResourceAmountChanged(Currency);
            }
            catch (Exception error)
            {
                Plugin.Instance?.Warn(error);
            }

            return true;
        }

        /// <summary>
        /// Collects up to the given number of unreserved single-unit currency
        /// packets from the building that pays for purchases.
        /// </summary>
        static List<ResourcePacket> GetPaymentPackets(int limit, out ResourceStorage storage)
        {
            List<ResourcePacket> packets = new List<ResourcePacket>(limit);
            // Every early return leaves storage null and the list empty.
            storage = null;

            if (RaceManager.Instance == null || CityManager.Instance == null)
            {
                return packets;
            }

            BuildingType type = RaceManager.Instance.GetBuildingTypeToTakeFrom(Currency);

            if (type == BuildingType.Unknown)
            {
                return packets;
            }

            BuildingCity coinStore = CityManager.Instance.GetBuilding(type);

            if (coinStore == null)
            {
                return packets;
            }

            storage = coinStore.GetStorage();

            if (storage == null || !storage.ShouldGenerateResourcePackets())
            {
                return packets;
            }

            List<ResourcePacket> all = storage.GetAllResourcePackets();

            // Walks back from the end of the store's list and keeps only unreserved one-unit gold
            // packets, so each packet counts as one coin.
            for (int index = all.Count - 1; index >= 0 && packets.Count < limit; index--)
            {
                ResourcePacket packet = all[index];

                if (!packet.IsReserved() && packet.GetResourceType() == Currency &&
                    packet.GetAmount() == 1)
                {
                    packets.Add(packet);
                }
            }

            return packets;
        }

        /// <summary>Takes every packet from storage, putting back the taken ones if any is missing.</summary>
        static bool Debit(ResourceStorage storage, List<ResourcePacket> packets, int price)
        {
            // Price only sizes this list; the packets passed in decide what is taken.
            List<ResourcePacket> removed = new List<ResourcePacket>(price);

            foreach (ResourcePacket packet in packets)
            {
                ResourcePacket taken =
                    storage.TakeResourcePacket(packet.GetIdentifier(), false);

                if (taken == null)
                {
                    foreach (ResourcePacket earlier in removed)
                    {
                        storage.AddResourcePacket(earlier, false);
                    }

                    return false;
                }

                removed.Add(taken);
            }

            return true;
        }
    }
}

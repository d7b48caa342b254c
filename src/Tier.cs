using System;
using System.Collections.Generic;

namespace MineshaftUpgrades
{
    // One upgrade ladder: what the next level costs, how fast this level
    // mines, how big this level's morning bonus is, and the state saved
    // between days.
    internal sealed class Tier
    {
        internal const int MaxLevel = 4;

        // Price of the next level, indexed by the current level.
        static readonly int[] Prices = { 8, 16, 32, 0 };

        // Percent taken off the mining time, per level.
        static readonly int[] TimeReductions = { 0, 10, 25, 50 };

        // Leading tag of the saved entry: [marker, level, lastBonusMorning].
        const int QueueMarker = 1297306881;

        internal int Level { get; private set; } = 1;

        // The date that already produced this level's morning bonus.
        // -1 means none yet.
        int lastBonusMorning = -1;

        // Cash price of the NEXT level the shop quotes, 0 once maxed.
        internal static int Price(int level)
        {
            // Level runs from 1 to MaxLevel, so level - 1 indexes 0 to 3. The trailing 0 is never
            // charged, because CanBuy stops at MaxLevel.
            return Prices[level - 1];
        }

        // Percent taken off the mining time at this level.
        internal static int TimeReduction(int level)
        {
            return TimeReductions[level - 1];
        }

        // Extra packets per morning once this level is owned.
        internal static int Bonus(int level)
        {
            return level - 1;
        }

        // Fraction of the normal mining duration at this level.
        internal static float DurationFactor(int level)
        {
            // At level 3 this gives (100 - 25) / 100 = 0.75 of the normal duration.
            return (100 - TimeReduction(level)) / 100.0f;
        }

        // Fails when the level changed since it was quoted, when maxed, or
        // when the price cannot be paid.
        internal bool CanBuy(int quotedLevel, int spendable)
        {
            // Matching the quoted level rejects a quote that went stale after another purchase.
            return quotedLevel == Level && Level < MaxLevel && spendable >= Price(Level);
        }

        // Debits the price and steps up. Returns false when the level
        // cannot be bought or the debit fails.
        internal bool TryBuy(int quotedLevel, int spendable, Func<int, bool> debit)
        {
            // Short-circuiting means debit runs only after CanBuy passes. A failed debit leaves
            // Level unchanged.
            if (!CanBuy(quotedLevel, spendable) || !debit(Price(Level)))
            {
                return false;
            }
            Level += 1;
            return true;
        }

        // The morning bonus: nothing at the lowest level, otherwise the
        // level's extra packets once per day, capped by the space.
        internal int ClaimMorningBonus(int day, int space)
        {
            if (day <= lastBonusMorning || Level == 1)
            {
                return 0;
            }
            // The morning is marked as used even when space is 0, so a full space forfeits that
            // day's bonus. Negative space yields 0.
            lastBonusMorning = day;
            return Math.Max(0, Math.Min(Bonus(Level), space));
        }

        // The saved entry, or null at level 1.
        internal List<int> Save()
        {
            // Level 1 never claims a bonus, so lastBonusMorning is still -1 there and nothing is
            // lost by not saving it.
            return Level == 1 ? null : new List<int> { QueueMarker, Level, lastBonusMorning };
        }

        // A foreign or malformed entry reads as level 1 with no bonus
        // claimed.
        internal void Restore(List<int> queue)
        {
            // A level of 1 is rejected because Save never writes one.
            var ours = queue != null && queue.Count == 3 && queue[0] == QueueMarker
                && queue[1] >= 2 && queue[1] <= MaxLevel && queue[2] >= -1;
            Level = ours ? queue[1] : 1;
            lastBonusMorning = ours ? queue[2] : -1;
        }
    }
}

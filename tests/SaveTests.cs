/*
 * Checks how BuildingVein saves its upgrade level through its queue list and restores it. A saved
 * record is a fixed marker, the level and a trailing -1. A vein with no upgrades reports no queue.
 * Malformed records load as level 1, and queues that aren't records are passed through. Upgrade
 * levels speed up only stone and gold veins.
 */
using System.Collections.Generic;
using SuperFantasyKingdom;
using SuperFantasyKingdom.Buildings;
using Xunit;

namespace MineshaftUpgrades.Tests
{
    public class SaveTests : Host
    {
        [Fact]
        public void SavedLevelLoadsBackIntoAPlacedVein()
        {
            GameManager.StartGame(Races.Humans, 24);
            BuildingVein vein = Place<BuildingVein>("HumanStoneVein");
            // A fresh vein has no upgrade to save, so its queue is null rather than an empty
            // record.
            Assert.Null(vein.GetQueue());
            Buy(vein, 2);

            List<int> saved = vein.GetQueue();
            // Buying twice from level 1 gives level 3, so the record holds 3.
            Assert.Equal(new List<int> { 1297306881, 3, -1 }, saved);

            // A second vein, loaded from the saved list, stands in for a vein restored after
            // reloading.
            BuildingVein loaded = Place<BuildingVein>("HumanStoneVein");
            loaded.SetQueue(saved);

            Assert.Contains("Level 3/4", Open(loaded).message);
            Assert.Equal(0.75f, loaded.GetWorkTimeMultiplier());
        }

        [Fact]
        public void ForeignQueuesLoadAsLevelOneAndAreKept()
        {
            GameManager.StartGame(Races.Humans, 8);
            List<int>[] foreign =
            {
                new List<int> { 1297306882, 3, -1 },
                new List<int> { 1297306881, 1, -1 },
                new List<int> { 1297306881, 5, -1 },
                new List<int> { 1297306881, 3 },
            };

            foreach (List<int> queue in foreign)
            {
                BuildingVein vein = Place<BuildingVein>("HumanStoneVein");
                // Setting level 2 first shows that a rejected record resets the vein to level 1
                // instead of keeping the earlier level.
                vein.SetQueue(new List<int> { 1297306881, 2, -1 });
                vein.SetQueue(queue);
                Assert.Contains("Level 1/4", Open(vein).message);
            }

            BuildingVein producing = Place<BuildingVein>("HumanGoldVein");
            Buy(producing, 1);
            // A queue that is not an upgrade record comes back unchanged from GetQueue.
            producing.queue = new List<int> { 7 };
            Assert.Equal(new List<int> { 7 }, producing.GetQueue());
        }

        [Fact]
        public void UpgradedStoneAndGoldVeinsWorkFaster()
        {
            GameManager.StartGame(Races.Undead, 0);
            BuildingVein pool = Place<BuildingVein>("UndeadSewageVein");
            // A base of 2.0 makes any scaling visible, so the unchanged 2.0 shows this vein
            // ignores its level.
            pool.workTimeMultiplier = 2.0f;
            pool.SetQueue(new List<int> { 1297306881, 4, -1 });
            Assert.Equal(2.0f, pool.GetWorkTimeMultiplier());

            GameManager.StartGame(Races.Humans, 0);
            // These are the 2.0 base times 1, 0.9, 0.75 and 0.5. Level 3 gives 2.0 × 0.75 = 1.5.
            float[] factors = { 2.0f, 1.8f, 1.5f, 1.0f };

            foreach (string prefab in new[] { "HumanStoneVein", "HumanGoldVein" })
            {
                for (int level = 1; level <= 4; level++)
                {
                    BuildingVein vein = Place<BuildingVein>(prefab);
                    vein.workTimeMultiplier = 2.0f;
                    vein.SetQueue(new List<int> { 1297306881, level, -1 });
                    Assert.Equal(factors[level - 1], vein.GetWorkTimeMultiplier());
                }
            }
        }
    }
}

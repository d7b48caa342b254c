/*
 * Follows upgraded sewage pools. Each level adds to the pool's mushroom storage and morning yield,
 * the level carries over to another pool through its queue, and connected pools shorten a
 * washhouse's generation cycle until they are destroyed.
 */
using System.Collections.Generic;
using SuperFantasyKingdom;
using SuperFantasyKingdom.Buildings;
using Xunit;

namespace MineshaftUpgrades.Tests
{
    public class OozeTests : Host
    {
        static int Mushrooms(BuildingVein pool)
        {
            return pool.GetStorage().GetAllResourcePackets().Count;
        }

        [Fact]
        public void UpgradedPoolStoresMoreAndYieldsMoreEachMorning()
        {
            GameManager.StartGame(Races.Undead, 24);
            BuildingVeinGenerateMorning pool = Place<BuildingVeinGenerateMorning>("UndeadSewageVein");
            ResourceStorage storage = pool.GetStorage();
            Buy(pool, 1);
            Assert.Equal(6, storage.GetStorageSpace(ResourceType.Mushrooms));
            Buy(pool, 1);
            Assert.Equal(7, storage.GetStorageSpace(ResourceType.Mushrooms));
            Assert.Contains("Level 3/4\nMorning Mushrooms +2, storage +2", Open(pool).message);

            BuildingVeinGenerateMorning loaded = Place<BuildingVeinGenerateMorning>("UndeadSewageVein");
            loaded.SetQueue(pool.GetQueue());
            Assert.Equal(7, loaded.GetStorage().GetStorageSpace(ResourceType.Mushrooms));

            // On day 1 the level-3 pool holds 3 packets, two more than the plain pool below gets,
            // and two single-unit carry jobs are registered.
            pool.OnMorningStart(1);
            Assert.Equal(3, Mushrooms(pool));
            Assert.Equal(2, JobManager.Instance.carryJobs.Count);
            Assert.All(JobManager.Instance.carryJobs, packet => Assert.Equal(1, packet.GetAmount()));

            // Repeating day 1 adds just one packet, for 4 in all, so the extras come only once per
            // day number.
            pool.OnMorningStart(1);
            Assert.Equal(4, Mushrooms(pool));

            // A full store forfeits the day's extra, even once space is made that day.
            for (int count = 0; count < 3; count++)
            {
                storage.AddResourcePacket(new ResourcePacket(ResourceType.Mushrooms, 1, false), false);
            }

            // The 4 packets held and the 3 just added fill all 7 places before day 2's morning.
            pool.OnMorningStart(2);
            foreach (ResourcePacket packet in storage.GetAllResourcePackets())
            {
                storage.TakeResourcePacket(packet.GetIdentifier(), false);
            }

            pool.OnMorningStart(2);
            Assert.Equal(1, Mushrooms(pool));

            BuildingVeinGenerateMorning plain = Place<BuildingVeinGenerateMorning>("UndeadSewageVein");
            plain.OnMorningStart(3);
            Assert.Equal(1, Mushrooms(plain));
            // A level-1 pool gets one packet and registers no carry job, so the count stays at the
            // 2 from day 1.
            Assert.Equal(2, JobManager.Instance.carryJobs.Count);
        }

        [Fact]
        public void ConnectedPoolsShortenTheirWashhouseCycle()
        {
            GameManager.StartGame(Races.Undead, 32);
            BuildingGeneratingg washhouse = Place<BuildingGeneratingg>("UndeadWashhouse");
            BuildingVeinGenerateMorning third = Place<BuildingVeinGenerateMorning>("UndeadSewageVein");
            BuildingVeinGenerateMorning second = Place<BuildingVeinGenerateMorning>("UndeadSewageVein");
            Buy(third, 2);
            Buy(second, 1);
            // There is no cut yet: the cycle is 60 seconds, though the pools are at levels 3 and
            // 2.
            Assert.Equal(60.0f, washhouse.GetGenerationDuration());

            third.Upgrade(1, false);
            second.Upgrade(1, false);

            // After Upgrade(1, false) on both pools the cycle is 45 seconds, 25% off 60.
            Assert.Equal(45.0f, washhouse.GetGenerationDuration());
            Assert.Contains("Level 3/4\nConnected cycle 25% shorter", Open(third).message);
            third.OnMorningStart(1);
            // On day 1 this pool yields a single packet and registers no carry jobs.
            Assert.Single(third.GetStorage().GetAllResourcePackets());
            Assert.Empty(JobManager.Instance.carryJobs);

            UnityEngine.Object.Destroy(third.gameObject);
            // With only the level-2 pool left the cut is 10%, giving 54 seconds, and with none
            // left the cycle is the full 60.
            Assert.Equal(54.0f, washhouse.GetGenerationDuration());
            UnityEngine.Object.Destroy(second.gameObject);
            Assert.Equal(60.0f, washhouse.GetGenerationDuration());
        }
    }
}

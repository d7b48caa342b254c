/*
 * Drives the mine art through placed buildings and host frames. A bought level swaps the sprite
 * for the plugin's frames, which move only while the worker's animator is enabled, and ooze pools
 * animate by the clock and raise their renderers' sorting order. Removing the art component, or
 * the plugin itself, hands back the game's sprite and sorting order.
 */
using System;
using System.Collections.Generic;
using SuperFantasyKingdom;
using SuperFantasyKingdom.Buildings;
using UnityEngine;
using Xunit;

namespace MineshaftUpgrades.Tests
{
    public class ArtTests : Host
    {
        static string Frame(Building mine) => mine.GetSpriteRenderer().sprite.name;

        static void Frames(int count, float seconds)
        {
            for (int frame = 0; frame < count; frame++)
            {
                Time.Frame(seconds);
            }
        }

        [Fact]
        public void UpgradedMinesShowTheirLevelsFramesUntilTheGameGetsItsArtBack()
        {
            GameManager.StartGame(Races.Humans, 8);
            BuildingVein vein = Place<BuildingVein>("HumanStoneVein");
            Buy(vein, 1);
            Assert.Equal("MineshaftUpgrades.Stone.2.0", Frame(vein));

            vein.GetBuildingAnimator().enabled = true;
            // Five half-second frames with the animator on carry the level-2 art from frame 0 to
            // frame 2, and one frame after it is switched off, frame 0 shows again.
            Frames(5, 0.5f);
            Assert.Equal("MineshaftUpgrades.Stone.2.2", Frame(vein));
            vein.GetBuildingAnimator().enabled = false;
            Frames(1, 0.5f);
            Assert.Equal("MineshaftUpgrades.Stone.2.0", Frame(vein));

            // A queue of zeros gives back the game's own frame, which Prefabs.Building names after
            // the prefab.
            vein.SetQueue(new List<int> { 0, 0, 0 });
            Assert.Equal("HumanStoneVein", Frame(vein));

            GameManager.StartGame(Races.Undead, 0);
            BuildingVein pool = Place<BuildingVein>("UndeadSewageVein");
            SpriteRenderer wheel = pool.transform.Find("Square").GetComponent<SpriteRenderer>();
            pool.SetQueue(new List<int> { 1297306881, 2, -1 });
            Assert.Equal(1, pool.GetSpriteRenderer().sortingOrder);
            Assert.Equal(1, wheel.sortingOrder);

            // A sixth of a second into a whole second, then a third of a second at a time.
            Time.Frame((float)Math.Ceiling(Time.time) - Time.time + 1 / 6f);
            string first = Frame(pool);
            Frames(1, 1 / 3f);
            Assert.NotEqual(first, Frame(pool));
            Assert.StartsWith("MineshaftUpgrades.Ooze.2.", Frame(pool));
            Frames(1, 1 / 3f);
            Assert.Equal(first, Frame(pool));

            UnityEngine.Object.Destroy(pool.GetComponent<MineAppearance>());
            Assert.Equal("UndeadSewageVein", Frame(pool));
            Assert.Equal(0, pool.GetSpriteRenderer().sortingOrder);
            Assert.Equal(0, wheel.sortingOrder);

            pool.SetQueue(new List<int> { 1297306881, 3, -1 });
            Assert.StartsWith("MineshaftUpgrades.Ooze.3.", Frame(pool));
            UnityEngine.Object.Destroy(plugin);
            Assert.Equal("UndeadSewageVein", Frame(pool));
            Assert.Equal(0, wheel.sortingOrder);
        }
    }
}

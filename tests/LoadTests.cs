/*
 * Checks that the plugin's patches come and go with it. While it lives, Plugin.Instance is the
 * host's plugin, and a bought level cuts the vein's work time to 0.9 and swaps its frame. Once the
 * plugin is destroyed, the instance is null, no panel opens, and the game's 1.0 multiplier and
 * sprite return.
 */
using SuperFantasyKingdom;
using SuperFantasyKingdom.Buildings;
using Xunit;

namespace MineshaftUpgrades.Tests
{
    public class LoadTests : Host
    {
        [Fact]
        public void LoadingPatchesTheGameAndUnloadingGivesItBack()
        {
            Assert.Same(plugin, Plugin.Instance);
            GameManager.StartGame(Races.Humans, 10);
            BuildingVein vein = Place<BuildingVein>("HumanStoneVein");
            string gameFrame = vein.GetSpriteRenderer().sprite.name;

            Assert.NotNull(Open(vein));
            Buy(vein, 1);
            Assert.Equal(0.9f, vein.GetWorkTimeMultiplier());
            Assert.Equal("MineshaftUpgrades.Stone.2.0", vein.GetSpriteRenderer().sprite.name);

            UnityEngine.Object.Destroy(plugin);

            Assert.Null(Plugin.Instance);
            Assert.Null(Open(vein));
            Assert.Equal(1.0f, vein.GetWorkTimeMultiplier());
            Assert.Equal(gameFrame, vein.GetSpriteRenderer().sprite.name);
        }
    }
}

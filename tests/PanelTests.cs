/*
 * Exercises the upgrade panel a vein opens: its text, the Accept and Cancel buttons and the
 * gamepad's selection. It covers paying from the treasury's gold, refusing when gold is short,
 * redrawing when the level changed under an open quote, offering only Cancel at the top level, and
 * giving no panel to buildings that are no usable mine.
 */
using System.Collections.Generic;
using SuperFantasyKingdom;
using SuperFantasyKingdom.Buildings;
using SuperFantasyKingdom.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MineshaftUpgrades.Tests
{
    public class PanelTests : Host
    {
        [Fact]
        public void AcceptBuysTheNextLevelWithGoldFromTheStore()
        {
            GameManager.StartGame(Races.Humans, 10);
            BuildingVein vein = Place<BuildingVein>("HumanStoneVein");
            UIOverlayMessage panel = Open(vein);
            Button accept = Button(panel, "Accept");

            Assert.Contains("Level 1/4\nStandard extraction time\nNext  10% less extraction time\nCost  8 Gold",
                panel.message);
            Assert.True(accept.interactable);
            Assert.Equal("8 Gold", Amount(panel).text);
            Assert.Equal(Color.white, Amount(panel).color);
            Assert.Same(accept.gameObject, GamepadManager.Instance.selected);

            // Accept pays 8 of the 10 gold, confirms and closes the overlay, so 2 stay in the
            // store and in the city total.
            accept.Click();

            Assert.Equal(2, Gold());
            Assert.Equal(2, ResourceManager.Instance.GetTotal(ResourceType.Gold));
            Assert.True(OverlayManager.Instance.confirmed);
            Assert.False(panel.gameObject.activeInHierarchy);
            Assert.Contains("Level 2/4", Open(vein).message);
        }

        [Fact]
        public void ShortPurseDisablesAcceptAndChargesNothing()
        {
            GameManager.StartGame(Races.Humans, 5);
            ResourceStorage store = CityManager.Instance.GetBuilding(BuildingType.Treasury).GetStorage();
            // With the reserved unit and the 5-unit packet, the store holds eleven units in seven
            // packets, yet the quote below still reports Not enough Gold for a cost of 8.
            store.AddResourcePacket(new ResourcePacket(ResourceType.Gold, 1, true), false);
            store.AddResourcePacket(new ResourcePacket(ResourceType.Gold, 5, false), false);
            UIOverlayMessage panel = Open(Place<BuildingVein>("HumanGoldVein"));

            Assert.Contains("Cost  8 Gold\nNot enough Gold", panel.message);
            Assert.False(Button(panel, "Accept").interactable);
            Assert.Equal(Color.red, Amount(panel).color);
            Assert.Same(Button(panel, "Cancel").gameObject, GamepadManager.Instance.selected);

            // Clicking the disabled Accept changes nothing: the count stays at 7 and the level
            // stays at 1.
            Button(panel, "Accept").Click();

            Assert.Equal(7, Gold());
            Assert.Contains("Level 1/4", panel.message);
        }

        [Fact]
        public void StaleQuoteFailsAndRedrawsAtTheCurrentLevel()
        {
            GameManager.StartGame(Races.Humans, 40);
            BuildingVein vein = Place<BuildingVein>("HumanStoneVein");
            UIOverlayMessage panel = Open(vein);
            // The queue now holds level 3 while the panel still shows the quote it drew at level
            // 1.
            vein.SetQueue(new List<int> { 1297306881, 3, -1 });

            // The stale click takes no gold and does not confirm, and the panel redraws with the
            // level-3 quote of 32 Gold.
            Button(panel, "Accept").Click();

            Assert.Equal(40, Gold());
            Assert.False(OverlayManager.Instance.confirmed);
            Assert.Contains("Level 3/4", panel.message);
            Assert.Contains("Cost  32 Gold", panel.message);
        }

        [Fact]
        public void TopLevelOffersOnlyCancel()
        {
            GameManager.StartGame(Races.Humans, 40);
            BuildingVein vein = Place<BuildingVein>("HumanStoneVein");
            vein.SetQueue(new List<int> { 1297306881, 4, -1 });
            UIOverlayMessage panel = Open(vein);

            Assert.Contains("Level 4/4 (Max level)\n50% less extraction time", panel.message);
            Assert.False(Button(panel, "Accept").gameObject.activeInHierarchy);
            Assert.Same(Button(panel, "Cancel").gameObject, GamepadManager.Instance.selected);

            Button(panel, "Cancel").Click();

            Assert.False(panel.gameObject.activeInHierarchy);
        }

        [Fact]
        public void BuildingsThatAreNoUsableMineGetNoPanel()
        {
            GameManager.StartGame(Races.Humans, 10);
            BuildingVein renamed = Place<BuildingVein>("HumanStoneVein");
            // Under this name the vein gets no panel, though its component is still a
            // BuildingVein.
            renamed.name = "HumanIronVein(Clone)";

            Assert.Null(Open(renamed));
            // The Undead pool gets no panel in a Humans game. Neither does any vein once the game
            // reads as not loaded, nor a Humans vein in an Undead game.
            Assert.Null(Open(Place<BuildingVein>("UndeadSewageVein")));

            BuildingVein vein = Place<BuildingVein>("HumanStoneVein");
            GameManager.Instance.loaded = false;
            Assert.Null(Open(vein));

            GameManager.StartGame(Races.Undead, 10);
            Assert.Null(Open(Place<BuildingVein>("HumanStoneVein")));
        }
    }
}

/*
 * Adds an upgrade panel to the building overlay of recognised mines and saves each mine's rank in
 * the building's save queue. The Generate prefix puts a MinePanel first in the element list.
 * MinePanel.Draw builds a stripped message panel, and DrawTier fills it with the current and next
 * rank, the price and the buttons. Accepting calls Mines.TryPurchase with the rank that was on
 * screen, then closes the overlay or redraws it.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using SuperFantasyKingdom;
using SuperFantasyKingdom.Buildings;
using SuperFantasyKingdom.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MineshaftUpgrades
{
    [HarmonyPatch(typeof(UIOverlayVariable), "Generate", typeof(Building),
        typeof(List<UIBuildingOverlayElement>), typeof(string))]
    static class AppendMineUpgrade
    {
        static void Prefix(Building building, ref List<UIBuildingOverlayElement> elements)
        {
            if (!(building is BuildingVein mine) || !Mines.CanUse(mine))
            {
                return;
            }

            // The list is copied before the insert so the caller's own list object is not changed.
            elements = new List<UIBuildingOverlayElement>(elements);
            elements.Insert(0, new MinePanel());
        }
    }

    sealed class MinePanel : UIBuildingOverlayElement
    {
        public override GameObject Draw(Building building)
        {
            BuildingVein mine = (BuildingVein)building;
            // Reuses the game's OverlayMessage prefab under the overlay selection, then hides its
            // background, stops its auto sizing and clears its padding.
            GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UI/OverlayMessage"),
                GetOverlaySelection());
            UIOverlayMessage panel = go.GetComponent<UIOverlayMessage>();
            panel.GetComponent<Image>().enabled = false;
            panel.GetComponent<ContentSizeFitter>().enabled = false;
            panel.GetComponent<VerticalLayoutGroup>().padding = new RectOffset();

            DrawTier(panel, mine);
            return null;
        }

        static string Benefit(BuildingVein mine, int level)
        {
            int reduction = Tier.TimeReduction(level);

            // Stone and gold show only the cut in extraction time. For Ooze, a connected pool
            // (IsUpgraded) shortens the washhouse cycle, and an unconnected one adds morning yield
            // and storage.
            if (Mines.Kind(mine) != Site.Ooze)
            {
                return reduction == 0 ? "Standard extraction time"
                                      : reduction + "% less extraction time";
            }

            string title = ResourceManager.Instance.GetResourcesTitle(ResourceType.Mushrooms, 0);

            if (mine.IsUpgraded())
            {
                return reduction == 0 ? "Standard connected production time"
                                      : "Connected cycle " + reduction + "% shorter";
            }

            int bonus = Tier.Bonus(level);

            return bonus == 0 ? "Standard morning yield"
                              : "Morning " + title + " +" + bonus + ", storage +" + bonus;
        }

        static void DrawTier(UIOverlayMessage panel, BuildingVein mine)
        {
            Tier tier = Mines.State(mine).Tier;
            // Every button captures the rank shown now, never a rank read after a click.
            int quoted = tier.Level;
            // At the top rank only Cancel is offered.
            string current = "Level " + quoted + "/" + Tier.MaxLevel;
            string benefit = Benefit(mine, quoted);
            Button cancel = panel.transform.Find("Buttons/Cancel")
                .GetComponent<Button>();
            panel.SetCancel("", () => OverlayManager.Instance.Cancel(true));

            if (quoted == Tier.MaxLevel)
            {
                panel.SetMessage("<color=#FFF0D4>" + current +
                                 " (Max level)\n" + benefit + "</color>");
                panel.RemoveAccept();
                GamepadManager.Instance.SetGameObjectToSelect(cancel.gameObject, true);
                return;
            }

            // Price of the step from the quoted rank to the next one.
            int next = Tier.Price(quoted);
            string coin = ResourceManager.Instance.GetResourcesTitle(Mines.Currency, 0);
            // Spendable counts at most Tier.Price(3) coins, and Tier.CanBuy decides from that
            // count and the quoted rank.
            bool affordable = tier.CanBuy(quoted, Mines.Spendable());
            string shortage = affordable ? "" : "\nNot enough " + coin;
            panel.SetMessage("<color=#FFF0D4>" + current +
                             "\n" + benefit +
                             "\nNext  " + Benefit(mine, quoted + 1) +
                             "\nCost  " + next + " " + coin + shortage + "</color>");

            Button accept = panel.SetAccept(new ResourceAmount(Mines.Currency, next), () =>
            {
                // A click that arrives after the panel was destroyed or hidden does nothing.
                if (panel == null || !panel.gameObject.activeInHierarchy)
                {
                    return;
                }

                if (Mines.TryPurchase(mine, quoted))
                {
                    OverlayManager.Instance.Confirm();
                }
                else if (Mines.CanUse(mine))
                {
                    // A failed purchase on a mine that is still usable redraws the panel with the
                    // current rank and balance.
                    DrawTier(panel, mine);
                }
            }, false);

            // When coin is short, the accept button is disabled, its amount turns red and gamepad
            // focus goes to Cancel.
            accept.interactable = affordable;
            accept.transform.Find("Amount").GetComponent<TextMeshProUGUI>().color =
                affordable ? Color.white : Color.red;
            GamepadManager.Instance.SetGameObjectToSelect(affordable
                ? accept.gameObject : cancel.gameObject, true);
        }
    }

    /// <summary>
    /// Stores the mine's rank in the building's otherwise empty save queue.
    /// </summary>
    [HarmonyPatch(typeof(BuildingCity), "GetQueue", new Type[0])]
    static class SaveMineTier
    {
        /// <summary>
        /// Pairs with RestoreMineTier, which reads this list back through SetQueue on load; a queue
        /// the game itself returns is left as it is.
        /// </summary>
        static void Postfix(BuildingCity __instance, ref List<int> __result)
        {
            if (__result == null && __instance is BuildingVein mine &&
                Mines.Kind(mine) != Site.None)
            {
                __result = Mines.State(mine).Tier.Save();
            }
        }
    }
}

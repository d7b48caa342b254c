using System;
using MineshaftUpgrades;
using SuperFantasyKingdom;
using SuperFantasyKingdom.Buildings;
using SuperFantasyKingdom.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Harmony patches the whole process, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MineshaftUpgrades.Tests
{
    /// <summary>
    /// The host's part: each test loads the plugin as the loader does, and unloads it after.
    /// </summary>
    public abstract class Host : IDisposable
    {
        protected readonly Plugin plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        public void Dispose()
        {
            UnityEngine.Object.Destroy(plugin);
        }

        protected static T Place<T>(string prefab) where T : BuildingCity
        {
            return (T)CityManager.Instance.Place(prefab);
        }

        /// <summary>Opens the building's overlay and returns the upgrade panel in it, or null.</summary>
        protected static UIOverlayMessage Open(Building building)
        {
            OverlayManager.Instance.Open(building);
            return OverlayManager.Instance.overlay.transform.Find("OverlayMessage(Clone)")
                ?.GetComponent<UIOverlayMessage>();
        }

        protected static Button Button(UIOverlayMessage panel, string name)
        {
            return panel.transform.Find("Buttons/" + name).GetComponent<Button>();
        }

        protected static TextMeshProUGUI Amount(UIOverlayMessage panel)
        {
            return Button(panel, "Accept").transform.Find("Amount").GetComponent<TextMeshProUGUI>();
        }

        protected static void Buy(BuildingVein mine, int levels)
        {
            for (int count = 0; count < levels; count++)
            {
                Button(Open(mine), "Accept").Click();
            }
        }

        protected static int Gold()
        {
            return CityManager.Instance.GetBuilding(BuildingType.Treasury).GetStorage().GetAllResourcePackets().Count;
        }
    }
}

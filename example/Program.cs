// The host's part, as the plugin loader and the game do it, in the stand-ins: load the plugin, buy one
// level of a stone vein through its overlay, then unload.
using MineshaftUpgrades;
using SuperFantasyKingdom;
using SuperFantasyKingdom.Buildings;
using SuperFantasyKingdom.UI;
using UnityEngine;
using UnityEngine.UI;

Plugin plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
GameManager.StartGame(Races.Humans, 10);
BuildingVein vein = (BuildingVein)CityManager.Instance.Place("HumanStoneVein");

UIOverlayMessage Panel()
{
    OverlayManager.Instance.Open(vein);
    return OverlayManager.Instance.overlay.transform.Find("OverlayMessage(Clone)").GetComponent<UIOverlayMessage>();
}

UIOverlayMessage panel = Panel();
System.Console.WriteLine(panel.message);
panel.transform.Find("Buttons/Accept").GetComponent<Button>().Click();
System.Console.WriteLine(Panel().message);
System.Console.WriteLine("Work-time multiplier: " + vein.GetWorkTimeMultiplier());
Object.Destroy(plugin);

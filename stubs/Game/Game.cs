// Stand-in for the game's managers, resources and prefabs (Assembly-CSharp), written from the plugin's
// calls: a started game with its race, its placed buildings, their packet storage, the city's resource
// totals and carry jobs. StartGame and CityManager.Place are the host's part.
using System.Collections.Generic;
using System.Linq;
using SuperFantasyKingdom.Buildings;
using SuperFantasyKingdom.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SuperFantasyKingdom
{
    public enum ResourceType { Gold, GoldOre, Stone, Mushrooms }
    public enum Races { Humans, Undead }
    public enum BuildingType { Unknown, Vein, Washhouse, Treasury }

    public struct ResourceAmount
    {
        public ResourceType type;
        public int amount;

        public ResourceAmount(ResourceType type, int amount)
        {
            this.type = type;
            this.amount = amount;
        }
    }

    public class ResourcePacket
    {
        static int lastIdentifier;
        readonly int identifier = ++lastIdentifier;
        readonly ResourceType type;
        readonly int amount;
        readonly bool reserved;

        public ResourcePacket(ResourceType type, int amount, bool reserved)
        {
            this.type = type;
            this.amount = amount;
            this.reserved = reserved;
        }

        public int GetIdentifier() => identifier;
        public ResourceType GetResourceType() => type;
        public int GetAmount() => amount;
        public bool IsReserved() => reserved;
    }

    public class ResourceStorage
    {
        readonly Dictionary<ResourceType, int> space = new Dictionary<ResourceType, int>();
        readonly List<ResourcePacket> packets = new List<ResourcePacket>();

        public int GetStorageSpace(ResourceType type) => space.TryGetValue(type, out int size) ? size : 0;
        public void SetStorageSpace(ResourceType type, int size) => space[type] = size;

        // Space less what it holds; the stand-in has no packets on their way in to count.
        public int SpaceForResource(ResourceType type, bool incoming)
        {
            return GetStorageSpace(type) - packets.Where(p => p.GetResourceType() == type).Sum(p => p.GetAmount());
        }

        // Every store of the stand-in keeps its resources as packets.
        public bool ShouldGenerateResourcePackets() => true;
        public List<ResourcePacket> GetAllResourcePackets() => new List<ResourcePacket>(packets);

        public ResourcePacket TakeResourcePacket(int identifier, bool notify)
        {
            ResourcePacket packet = packets.Find(p => p.GetIdentifier() == identifier);
            packets.Remove(packet);
            return packet;
        }

        public void AddResourcePacket(ResourcePacket packet, bool notify) => packets.Add(packet);
    }

    public class GameManager
    {
        public static GameManager Instance { get; private set; }
        public bool loaded;

        public bool IsGameLoaded() => loaded;

        // The host starts a game: the managers, the prefabs, and the store the race pays gold from,
        // holding that many single-unit gold packets.
        public static void StartGame(Races race, int gold)
        {
            Prefabs.Register();
            Instance = new GameManager { loaded = true };
            RaceManager.Instance = new RaceManager { race = race };
            CityManager.Instance = new CityManager();
            ResourceManager.Instance = new ResourceManager();
            JobManager.Instance = new JobManager();
            OverlayManager.Instance = new OverlayManager();
            GamepadManager.Instance = new GamepadManager();
            ResourceStorage treasury = CityManager.Instance.Place("Treasury").GetStorage();

            for (int count = 0; count < gold; count++)
            {
                treasury.AddResourcePacket(new ResourcePacket(ResourceType.Gold, 1, false), false);
            }

            ResourceManager.Instance.ResourceAmountChanged(ResourceType.Gold);
        }
    }

    public class RaceManager
    {
        public static RaceManager Instance { get; internal set; }
        internal Races race;

        public Races GetRace() => race;

        public BuildingType GetBuildingTypeToTakeFrom(ResourceType type)
        {
            return type == ResourceType.Gold ? BuildingType.Treasury : BuildingType.Unknown;
        }
    }

    public class CityManager
    {
        public static CityManager Instance { get; internal set; }
        readonly List<BuildingCity> buildings = new List<BuildingCity>();

        // The host places a building as the game does, from its prefab.
        public BuildingCity Place(string prefab)
        {
            BuildingCity building = Object.Instantiate(Resources.Load<GameObject>(prefab), null)
                .GetComponent<BuildingCity>();
            buildings.Add(building);
            return building;
        }

        public BuildingCity GetBuilding(BuildingType type) => buildings.Find(b => b && b.GetBuildingType() == type);
        internal IEnumerable<BuildingCity> Placed() => buildings.Where(b => b);
    }

    public class ResourceManager
    {
        public static ResourceManager Instance { get; internal set; }
        readonly Dictionary<ResourceType, int> totals = new Dictionary<ResourceType, int>();

        public int GetTotal(ResourceType type) => totals.TryGetValue(type, out int total) ? total : 0;
        public string GetResourcesTitle(ResourceType type, int amount) => type.ToString();

        public void ResourceAmountChanged(ResourceType type)
        {
            totals[type] = CityManager.Instance.Placed().SelectMany(b => b.GetStorage().GetAllResourcePackets())
                .Where(p => p.GetResourceType() == type).Sum(p => p.GetAmount());
        }
    }

    public class JobManager
    {
        public static JobManager Instance { get; internal set; }
        public readonly List<ResourcePacket> carryJobs = new List<ResourcePacket>();

        public void RegisterCarryJob(Building from, ResourcePacket packet, Building to) => carryJobs.Add(packet);
    }

    static class Prefabs
    {
        internal static void Register()
        {
            Worker(Building<BuildingVein>("HumanStoneVein", BuildingType.Vein, ResourceType.Stone, 5));
            Worker(Building<BuildingVein>("HumanGoldVein", BuildingType.Vein, ResourceType.GoldOre, 5));
            Child(Building<BuildingVeinGenerateMorning>("UndeadSewageVein", BuildingType.Vein, ResourceType.Mushrooms, 5)
                .gameObject, "Square").AddComponent<SpriteRenderer>();
            Building<BuildingGeneratingg>("UndeadWashhouse", BuildingType.Washhouse, ResourceType.Mushrooms, 5);
            Building<BuildingCity>("Treasury", BuildingType.Treasury, ResourceType.Gold, 100);

            GameObject message = new GameObject("OverlayMessage");
            message.AddComponent<UIOverlayMessage>();
            message.AddComponent<Image>();
            message.AddComponent<ContentSizeFitter>();
            message.AddComponent<VerticalLayoutGroup>();
            GameObject buttons = Child(message, "Buttons");
            GameObject accept = Child(buttons, "Accept");
            accept.AddComponent<Button>();
            Child(accept, "Amount").AddComponent<TextMeshProUGUI>();
            Child(buttons, "Cancel").AddComponent<Button>();
            Resources.Register("UI/OverlayMessage", message);
        }

        // A building with its type, resource, storage size and a renderer showing the game's own frame,
        // registered under its name.
        static T Building<T>(string name, BuildingType type, ResourceType resource, int capacity)
            where T : Building, new()
        {
            GameObject go = new GameObject(name);
            T building = go.AddComponent<T>();
            building.type = type;
            building.resource = resource;
            building.capacity = capacity;
            building.spriteRenderer = go.AddComponent<SpriteRenderer>();
            building.spriteRenderer.sprite = Sprite.Create(new Texture2D(32, 32, TextureFormat.RGBA32, false),
                new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 16.0f);
            building.spriteRenderer.sprite.name = name;
            Resources.Register(name, go);
            return building;
        }

        // The vein's worker, whose animator the game enables while the worker works the vein.
        static void Worker(BuildingVein vein)
        {
            vein.animator = Child(vein.gameObject, "Worker").AddComponent<BuildingAnimator>();
            vein.animator.enabled = false;
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }
    }
}

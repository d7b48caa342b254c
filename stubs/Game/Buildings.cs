// Stand-in for the game's buildings (Assembly-CSharp, SuperFantasyKingdom.Buildings), written from the
// plugin's calls. The methods the plugin patches are declared on the classes it names, with its
// parameter names, and are never inlined.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace SuperFantasyKingdom.Buildings
{
    public class Building : MonoBehaviour
    {
        public BuildingType type;
        public ResourceType resource;
        public int capacity;
        public bool remove;
        public SpriteRenderer spriteRenderer;
        public BuildingAnimator animator;
        ResourceStorage storage;

        void Awake()
        {
            storage = new ResourceStorage();
            storage.SetStorageSpace(resource, capacity);
        }

        public BuildingType GetBuildingType() => type;
        public ResourceType GetResource() => resource;
        public ResourceStorage GetStorage() => storage;
        public bool ShouldRemove() => remove;
        public SpriteRenderer GetSpriteRenderer() => spriteRenderer;
        public BuildingAnimator GetBuildingAnimator() => animator;
    }

    public class BuildingCity : Building
    {
        // The production queue, null where the building runs none (veins).
        public List<int> queue;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<int> GetQueue() => queue;
    }

    public class BuildingResource : BuildingCity
    {
        // A loaded queue is taken by a building that runs one.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetQueue(List<int> queue)
        {
            if (this.queue != null)
            {
                this.queue = queue;
            }
        }
    }

    public class BuildingVein : BuildingResource
    {
        public float workTimeMultiplier = 1.0f;
        protected bool upgraded;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetWorkTimeMultiplier() => workTimeMultiplier;

        public bool IsUpgraded() => upgraded;

        // A new packet in the vein's storage, or null without space for it.
        public ResourcePacket GenerateResource(ResourceType type, Vector3 position, int amount, bool reserved)
        {
            if (GetStorage().SpaceForResource(type, false) < amount)
            {
                return null;
            }

            ResourcePacket packet = new ResourcePacket(type, amount, reserved);
            GetStorage().AddResourcePacket(packet, false);
            return packet;
        }
    }

    public class BuildingVeinGenerateMorning : BuildingVein
    {
        public int morningYield = 1;
        BuildingCity m_Target;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMorningStart(int obj)
        {
            for (int count = 0; count < morningYield; count++)
            {
                GenerateResource(resource, transform.position, 1, false);
            }
        }

        // Connects the pool to the city's washhouse.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Upgrade(int level, bool free)
        {
            m_Target = CityManager.Instance.GetBuilding(BuildingType.Washhouse);
            upgraded = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnDestroy()
        {
            m_Target = null;
        }
    }

    public class BuildingGeneratingg : BuildingCity
    {
        public float generationDuration = 60.0f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetGenerationDuration() => generationDuration;
    }

    // The worker's animator, enabled while the worker works the building.
    public class BuildingAnimator : MonoBehaviour { }
}

using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using uFrame.Kernel;

namespace GartaLin.Services
{
    public class PushResourcesCmd
    {
        public Resource[] resources;
        public bool isPlayerAchievement;
    }

    public class PopResourcesCmd
    {
        public Resource[] resources;
    }

    public class EventMaxResourcesReached
    {
        public Resource.eType type;
    }

    /// <summary>
    /// The level's stock per resource type, filled from the level config and changed by push and
    /// pop commands; each change is published with the new total.
    /// </summary>
    public class ResourceManager : SystemServiceMonoBehavior
    {
        private Dictionary<Resource.eType, int> stock = new Dictionary<Resource.eType, int>();

        public int maxCount = 999;

        public override void Setup()
        {
            base.Setup();
            this.OnEvent<LevelSettingsServiceLoadedEvent>().Subscribe(x =>
            {
                // The starting stock is written as "resources = food:5, gold:2"; every type is
                // announced, so the resource bar starts from the level's stock.
                stock.Clear();
                foreach (var resource in uFrameKernel.Container.Resolve<LevelSettingsService>().levelConfig.GetResources("resources"))
                {
                    stock[resource.Type] = GetCount(resource.Type) + resource.Count;
                }
                foreach (Resource.eType type in Enum.GetValues(typeof(Resource.eType)))
                {
                    Publish(new EventResourcesChanged() { Type = type, Count = GetCount(type) });
                }
            });
            this.OnEvent<PushResourcesCmd>().Subscribe(x =>
            {
                foreach (var resource in x.resources)
                {
                    Change(resource.Type, resource.Count);
                }
                // Only goods the player earned count for achievements, not refunds.
                if (x.isPlayerAchievement)
                {
                    foreach (var resource in x.resources)
                    {
                        Publish(new AchievementCounterEvent() { ev = "COLLECTED_" + resource.Type, count = resource.Count });
                    }
                }
            });
            this.OnEvent<PopResourcesCmd>().Subscribe(x =>
            {
                foreach (var resource in x.resources)
                {
                    Change(resource.Type, -resource.Count);
                }
            });
        }

        private void Change(Resource.eType type, int delta)
        {
            int count = GetCount(type) + delta;
            if (count > maxCount)
            {
                count = maxCount;
                Publish(new EventMaxResourcesReached() { type = type });
            }
            stock[type] = count;
            Publish(new EventResourcesChanged() { Type = type, Count = count });
        }

        public int GetCount(Resource.eType type)
        {
            int count;
            return stock.TryGetValue(type, out count) ? count : 0;
        }

        public bool HasResources(Resource[] resources)
        {
            return GetNotEnoughResources(resources).Length == 0;
        }

        /// <summary>
        /// The part of each requirement that the stock lacks, e.g. 5 gold needed with 3 held gives
        /// 2 gold.
        /// </summary>
        public Resource[] GetNotEnoughResources(Resource[] resources)
        {
            return resources.Where(x => GetCount(x.Type) < x.Count)
                .Select(x => new Resource(x.Type, x.Count - GetCount(x.Type))).ToArray();
        }

        /// <summary>
        /// A secret find turns into one of the three common resources, equally likely.
        /// </summary>
        public Resource.eType GetSecretResourceType()
        {
            var types = new[] { Resource.eType.FOOD, Resource.eType.GOLD, Resource.eType.MATERIALS };
            return types[SelectIndexByPriorities(new float[] { 1f, 1f, 1f })];
        }

        /// <summary>
        /// Picks an index with chance proportional to its weight, e.g. 25/25/25/50 gives the last
        /// index two times in five.
        /// </summary>
        public static int SelectIndexByPriorities(float[] priorities)
        {
            float value = UnityEngine.Random.Range(0f, priorities.Sum());
            for (int i = 0; i < priorities.Length; i++)
            {
                value -= priorities[i];
                if (value < 0f)
                {
                    return i;
                }
            }
            return priorities.Length - 1;
        }
    }
}

using System.Collections.Generic;
using GartaLin.Classes.Pool;
using uFrame.Kernel;

namespace GartaLin.Services
{
    /// <summary>
    /// Pools of reusable entities keyed by the original's pool name.
    /// </summary>
    public class PoolService : SystemServiceMonoBehavior
    {
        private Dictionary<string, EntityPool> pools = new Dictionary<string, EntityPool>();

        /// <summary>
        /// Registering a name again starts a fresh pool from the new original, with count copies
        /// made ready.
        /// </summary>
        public void Register(Entity original, int count)
        {
            var pool = new EntityPool(original);
            pools[original.GetPoolName()] = pool;
            for (int i = 0; i < count; i++)
            {
                pool.Release(pool.Create());
            }
        }

        public Entity Fetch(string name)
        {
            return pools[name].Fetch();
        }

        public void Release(Entity entity)
        {
            pools[entity.GetPoolName()].Release(entity);
        }
    }
}

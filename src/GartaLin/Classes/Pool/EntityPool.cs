using System.Collections.Generic;
using UnityEngine;

namespace GartaLin.Classes.Pool
{
    /// <summary>
    /// Free copies of one original entity. Copies are made beside the original and carry its
    /// name, so they come back to the same pool.
    /// </summary>
    public class EntityPool
    {
        public Entity original;

        private List<Entity> free = new List<Entity>();

        public EntityPool(Entity original)
        {
            this.original = original;
        }

        public Entity Create()
        {
            GameObject copy = Object.Instantiate(original.gameObject, original.transform.parent);
            copy.name = original.name;
            return copy.GetComponent(original.GetType()) as Entity;
        }

        /// <summary>
        /// Copies destroyed with their scene are skipped.
        /// </summary>
        public Entity Fetch()
        {
            Entity entity = null;
            while (entity == null && free.Count > 0)
            {
                entity = free[free.Count - 1];
                free.RemoveAt(free.Count - 1);
            }
            if (entity == null)
            {
                entity = Create();
            }
            entity.OnPoolFetch();
            return entity;
        }

        public void Release(Entity entity)
        {
            entity.OnPoolRelease();
            free.Add(entity);
        }
    }
}

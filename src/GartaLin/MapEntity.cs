using UnityEngine;

namespace GartaLin
{
    /// <summary>
    /// An entity placed on the map: entry points for workers, input callbacks, animator events and
    /// depth ordering by its height on the map.
    /// </summary>
    public class MapEntity : Entity
    {
        public enum eVirtualSortingLayer
        {
            DEFAULT = 0,
            BACKGROUND = 1,
            FOREGROUND = 2
        }

        /// <summary>
        /// Offsets from the object's position where workers stand, one per slot.
        /// </summary>
        public Vector3[] enterPoints = new Vector3[0];

        [HideInInspector]
        public SpriteRenderer[] spriteRenderers = new SpriteRenderer[0];

        public eVirtualSortingLayer sortingLayer = eVirtualSortingLayer.DEFAULT;

        /// <summary>
        /// Keeps z equal to y (shifted by the virtual layer) so that lower objects are drawn in
        /// front.
        /// </summary>
        public bool isNeedAutoalign = true;

        public override void Awake()
        {
            base.Awake();
            spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
        }

        public override void Update()
        {
            base.Update();
            if (isNeedAutoalign)
            {
                Vector3 p = transform.position;
                p.z = p.y + (sortingLayer == eVirtualSortingLayer.BACKGROUND ? 100f : sortingLayer == eVirtualSortingLayer.FOREGROUND ? -100f : 0f);
                transform.position = p;
            }
        }

        public void SetMapLayer(int layer)
        {
            sortingLayer = (eVirtualSortingLayer)layer;
        }

        public virtual Vector3 GetEntryPoint(int idx)
        {
            if (HaveEntryPoint(idx))
            {
                return enterPoints[idx] + transform.position;
            }
            return transform.position;
        }

        public virtual bool HaveEntryPoint(int idx)
        {
            return idx >= 0 && idx < enterPoints.Length;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        public virtual void OnInputEnter()
        {
        }

        public virtual void OnInputExit()
        {
        }

        public virtual void OnInputDown()
        {
        }

        public virtual void OnInputDownAlternate()
        {
        }

        public virtual void OnAnimatorEvent(string ev)
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }
}

using System.Collections.Generic;
using GartaLin.Components;
using uFrame.Kernel;
using UnityEngine;

namespace GartaLin.Services
{
    /// <summary>
    /// Turns the pointer into input calls on the map object under it. Windows and cutscenes push
    /// named input frames; map objects get input only while no frame is open.
    /// </summary>
    public class InputService : SystemServiceMonoBehavior
    {
        private Stack<string> frames = new Stack<string>();

        private GameObject hovered;

        public void Push(string frame)
        {
            frames.Push(frame);
        }

        public void Pop()
        {
            frames.Pop();
        }

        public string GetCurrentFrame()
        {
            return frames.Count > 0 ? frames.Peek() : null;
        }

        public Vector3 GetPointerPosition()
        {
            Vector3 position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            position.z = 0f;
            return position;
        }

        public bool GetIsInputDown()
        {
            return Input.GetMouseButton(0);
        }

        public GameObject GetObjectUnderMouse()
        {
            return GetObjectUnder(GetPointerPosition());
        }

        /// <summary>
        /// The object owning the nearest enabled 2D collider at the point: a proxy collider stands
        /// for its parent, and a collider in a map object's children for the map object.
        /// </summary>
        public GameObject GetObjectUnder(Vector3 position)
        {
            Collider2D found = Physics2D.OverlapPoint(position);
            if (found == null)
            {
                return null;
            }

            GameObject go = found.gameObject;
            var proxy = go.GetComponent<ProxyCollider>();
            if (proxy != null)
            {
                go = proxy.parent;
            }
            var entity = go.GetComponentInParent<MapEntity>();
            return entity != null ? entity.gameObject : go;
        }

        void Update()
        {
            GameObject under = GetCurrentFrame() == null ? GetObjectUnderMouse() : null;

            if (under != hovered)
            {
                if (hovered != null)
                {
                    hovered.SendMessage("OnInputExit", SendMessageOptions.DontRequireReceiver);
                }
                hovered = under;
                if (under != null)
                {
                    under.SendMessage("OnInputEnter", SendMessageOptions.DontRequireReceiver);
                }
            }

            if (under != null && Input.GetMouseButtonDown(0))
            {
                under.SendMessage("OnInputDown", SendMessageOptions.DontRequireReceiver);
            }
            else if (under != null && Input.GetMouseButtonDown(1))
            {
                under.SendMessage("OnInputDownAlternate", SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}

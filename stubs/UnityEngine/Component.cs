// Stand-in for the Unity engine: Component and Behaviour.
using System;

namespace UnityEngine
{
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { Alive(); return go; } }
        public Transform transform { get { Alive(); return go.transform; } }

        void Alive()
        {
            if (destroyed) throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
        }
        /// <summary>
        /// Unlike gameObject and transform, name, the GetComponent calls and SendMessage skip the
        /// destroyed check, so they do not throw on a destroyed component as Unity does.
        /// </summary>
        public override string name { get { return go.name; } set { go.name = value; } }

        // Called when an engine part (not a script) becomes live: added to, or activated with, a live object.
        internal virtual void OnLive() { }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                m_Enabled = value;
                if (this is MonoBehaviour mb && mb.awoken) World.Refresh(mb);
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && go != null && go.Live; } }
    }
}

// Stand-in for the Unity engine: MonoBehaviour (coroutines and Invoke; the lifecycle runs in World).
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnabled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.Live)
            {
                Debug.LogError("Coroutine couldn't be started because " + name + " is inactive");
                return null;
            }
            var c = new Coroutine(this, routine);
            World.coroutines.Add(c);
            c.Resume();
            return c;
        }

        public void StopAllCoroutines() { foreach (var c in World.coroutines.Where(c => c.owner == this)) c.done = true; }

        public void Invoke(string methodName, float time) { World.invokes.Add(new World.Invocation { owner = this, method = methodName, due = Time.time + time }); }
    }
}

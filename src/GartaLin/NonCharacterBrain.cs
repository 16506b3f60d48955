using System.Collections.Generic;
using UnityEngine;

namespace GartaLin
{
    /// <summary>
    /// Task queue of a map object that is not a CharacterEntity, run like Brain's.
    /// </summary>
    public class NonCharacterBrain
    {
        protected GameObject gameObject;

        protected Queue<BrainTask> queue = new Queue<BrainTask>();

        public NonCharacterBrain(GameObject gameObject)
        {
            this.gameObject = gameObject;
        }

        public void PushTask(BrainTask task)
        {
            queue.Enqueue(task);
        }

        public void Update()
        {
            while (queue.Count > 0)
            {
                var task = queue.Peek();
                if (!task.IsStarted())
                {
                    task.Start();
                }
                if (!task.Update())
                {
                    break;
                }
                queue.Dequeue();
                task.Stop();
            }
        }

        public void SendEvent(string ev)
        {
            if (queue.Count > 0)
            {
                queue.Peek().SendEvent(ev);
            }
        }
    }
}

/*
 * Runs a character's queued BrainTasks one at a time, in first-in first-out order. PushTask binds
 * each task to the character and adds it to the queue. On each Update the head task is started if
 * needed and ticked; once its Update returns true it is removed and stopped, and the next task is
 * handled in the same call. SendEvent reaches only the head task, and Reset stops every started
 * task, empties the queue and shows the worker again.
 */
using System.Collections.Generic;
using GartaLin;
using GartaLin.Classes;
using UnityEngine;

namespace GartaLin
{
    public class Brain
    {
        protected CharacterEntity character;

        /// <summary>
        /// The head of the queue is the running task; tasks behind it are not started until it
        /// completes.
        /// </summary>
        protected Queue<BrainTask> queue = new Queue<BrainTask>();

        public Brain(CharacterEntity entity)
        {
            character = entity;
        }

        public BrainTask GetCurrentTask()
        {
            return queue.Count > 0 ? queue.Peek() : null;
        }

        /// <summary>
        /// Loops so that several tasks that finish at once can all complete in one frame. With a
        /// queue of ExitHome then MoveTo, ExitHome starts and returns true and is removed; the loop
        /// repeats and MoveTo starts in the same call. A task whose Update never returns true holds
        /// up the whole queue.
        /// </summary>
        public void Update()
        {
            bool hackRun = true;

            while (hackRun)
            {
                hackRun = false;

                if (queue.Count > 0)
                {
                    var task = queue.Peek();
                    if (!task.IsStarted())
                    {
                        task.Start();
                    }

                    if (task.Update())
                    {
                        //task finished, remove it
                        queue.Dequeue();
                        // Dequeue comes before Stop, so GetCurrentTask called from inside Stop
                        // already returns the next task.
                        task.Stop();
                        hackRun = true;
                    }

                }
            }

            
        }

        /// <summary>
        /// Stop is called only on tasks that were started. Show runs afterwards so a worker hidden
        /// by an interaction is visible again.
        /// </summary>
        public void Reset()
        {
            while (queue.Count > 0)
            {
                var task = queue.Dequeue();
                if (task.IsStarted())
                {
                    task.Stop();
                }
            }
            Show();
        }

        public void PushTask(BrainTask task)
        {
            // The owner must be set before the task runs, because Start and Update read character.
            task.SetOwner(character);
            queue.Enqueue(task);
        }

        public void SendEvent(string ev)
        {
            var task = this.GetCurrentTask();
            if (task != null)
            {
                // Only the head task receives events; queued tasks never see them.
                task.SendEvent(ev);
            }
        }

        public int GetTaskCount()
        {
            return queue.Count;
        }

        public GameObject GetGameObject()
        {
            return character.gameObject;
        }

        public virtual void Hide()
        {
            // Has an effect only when the character is a WorkerEntity; other characters are left
            // as they are.
            if (character is WorkerEntity)
            {
                (character as WorkerEntity).Hide();
            }
        }

        public virtual void Show()
        {
            if (character is WorkerEntity)
            {
                (character as WorkerEntity).Show();
            }
        }
    }
}

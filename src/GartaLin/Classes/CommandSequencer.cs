/*
 * Runs queued actions one at a time: Update only advances the front action and removes it once its
 * Update returns true, so each action finishes before the next begins.
 */
using System.Collections.Generic;

namespace GartaLin.Classes
{
    public class CommandSequencerAction
    {
        /// <summary>
        /// The base action reports done at once, so it leaves the queue on its first update.
        /// </summary>
        public virtual bool Update()
        {
            return true;
        }
    }

    public class CommandSequencer
    {
        private readonly Queue<CommandSequencerAction> commandQueue = new Queue<CommandSequencerAction>();

        public void PushCmd(CommandSequencerAction cmd)
        {
            commandQueue.Enqueue(cmd);
        }

        public void Update()
        {
            // Does nothing while the queue is empty.
            if (commandQueue.Count > 0)
            {
                var c = commandQueue.Peek();
                if (c.Update()) commandQueue.Dequeue();
            }
        }
    }
}

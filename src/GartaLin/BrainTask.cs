/*
 * Base unit of work for Brain. Start sets the started flag and Stop clears it, so overrides must
 * call base to keep IsStarted accurate. Update returning true means the task is done.
 */
using GartaLin;
using GartaLin.Classes;
using UnityEngine;

namespace GartaLin
{
    public class BrainTask
    {
        protected CharacterEntity character;

        bool isStarted = false;

        public void SetOwner(CharacterEntity entity)
        {
            character = entity;
        }

        public virtual void Start()
        {
            isStarted = true;
        }

        public virtual void Stop()
        {
            isStarted = false;
        }

        public virtual bool Update()
        {
            // The default finishes on the first tick, so subclasses that only act in Start
            // complete at once.
            return true;
        }

        public bool IsStarted()
        {
            return isStarted;
        }

        public virtual void SendEvent(string ev)
        {
            
        }
    }
}

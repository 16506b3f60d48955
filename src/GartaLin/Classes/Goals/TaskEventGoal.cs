/*
 * Goal that completes the first time a named event arrives; its highlight targets are the map
 * entities whose guid matches the configured one.
 */
using System.Collections.Generic;
using GartaLin.Services;
using UnityEngine;

namespace GartaLin.Classes.Goals
{
    public class TaskEventGoal : BaseGoal
    {
        string ev;
        string guid;
        bool isComplete = false;

        public TaskEventGoal(IniSectionAccessor accessor)
            : base(accessor)
        {
            ev = accessor.GetString("event");
            guid = accessor.GetString("guid");
        }

        public override bool IsComplete()
        {
            return isComplete;
        }

        public override string GetDescription()
        {
            return header;
        }

        public override void OnEvent(string ev, params object[] data)
        {
            base.OnEvent(ev, data);

            // Only the incoming name is lowercased, so the configured event must be written in
            // lowercase to ever match.
            if (this.ev == ev.ToLower())
            {
                // Once set, the flag is never cleared, so the goal stays complete.
                isComplete = true;
            }
        }

        public override GameObject[] GetTargets()
        {
            var resourceMapEntities = Object.FindObjectsOfType<ResourceMapEntity>();

            var targets = new List<GameObject>();
            // An empty or missing guid gives no targets.
            if (!string.IsNullOrEmpty(guid))
            {
                for (var i = 0; i < resourceMapEntities.Length; i++)
                {
                    if (resourceMapEntities[i].guid == guid)
                    {
                        targets.Add(resourceMapEntities[i].gameObject);
                    }
                }
            }
            return targets.ToArray();
        }
    }

}

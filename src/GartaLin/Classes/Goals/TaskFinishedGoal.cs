/*
 * Reads the guid list from "param", so the goal is met once the configured event has arrived for
 * each of those guids.
 */
using System.Collections.Generic;
using System.Linq;
using GartaLin.Services;
using uFrame.Kernel;
using UnityEngine;

namespace GartaLin.Classes.Goals
{
    /// <summary>
    /// Goal met when an event has arrived for each listed guid; pendingGuids keeps the ones still to
    /// come, for highlighting.
    /// </summary>
    public class TaskFinishedGoal : BaseGoal
    {
        string[] guids;
        List<string> pendingGuids;
        int count;
        string ev;
        public TaskFinishedGoal(IniSectionAccessor accessor)
            : base(accessor)
        {
            guids = accessor.GetStringArray("param");
            // With an empty list, count starts at zero and the goal is complete at once.
            count = guids.Length;
            ev = accessor.GetString("event");
            pendingGuids = new List<string>(guids);
        }

        public override bool IsComplete()
        {
            return count == 0;
        }

        public override string GetDescription()
        {
            return header;
        }

        public override void OnEvent(string ev, params object[] data)
        {
            base.OnEvent(ev, data);

            if (this.ev == ev.ToLower())
            {
                // The first data item must be a guid that is still pending; repeat events for a
                // guid already handled are ignored because it has been removed.
                if (data.Length > 0 && data[0] is string && pendingGuids.Contains(data[0] as string))
                {
                    // Example: with guids a and b, an event for a leaves count 1, a second a is
                    // ignored, and then b brings count to 0.
                    count--;
                    pendingGuids.Remove(data[0] as string);
                }
            }
        }

        public override GameObject[] GetTargets()
        {
            var resourceMapEntities = Object.FindObjectsOfType<ResourceMapEntity>();

            var targets = new List<GameObject>();

            // Only entities for guids still pending are returned, so finished ones stop being
            // highlighted.
            for (var i = 0; i < resourceMapEntities.Length; i++)
            {
                for (var j = 0; j < pendingGuids.Count; j++)
                {
                    if (resourceMapEntities[i].guid == pendingGuids[j])
                    {
                        targets.Add(resourceMapEntities[i].gameObject);
                    }
                }
            }
            return targets.ToArray();
        }
    }

}

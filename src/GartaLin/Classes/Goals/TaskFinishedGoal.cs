using System.Collections.Generic;
using System.Linq;
using GartaLin.Services;
using uFrame.Kernel;
using UnityEngine;

namespace GartaLin.Classes.Goals
{
    /// <summary>
    /// Goal met when an event has arrived for each listed guid; dGuids keeps the ones still pending
    /// for highlighting.
    /// </summary>
    public class TaskFinishedGoal : BaseGoal
    {
        string[] guids;
        List<string> dGuids;
        int count;
        string ev;
        public TaskFinishedGoal(IniSectionAccessor accessor)
            : base(accessor)
        {
            guids = accessor.GetStringArray("param");
            // An empty param list makes the goal complete from the start.
            count = guids.Length;
            ev = accessor.GetString("event");
            dGuids = new List<string>(guids);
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
                // The guid comes from data[0]; other payloads are ignored.
                if (data.Length > 0 && data[0] is string && dGuids.Contains(data[0] as string))
                {
                    count--;
                    dGuids.Remove(data[0] as string);
                }
            }
        }

        public override GameObject[] GetTargets()
        {
            var resourceMapEntities = Object.FindObjectsOfType<ResourceMapEntity>();

            var targets = new List<GameObject>();

            // Highlights only guids not yet finished, so finished objects stop being highlighted.
            for (var i = 0; i < resourceMapEntities.Length; i++)
            {
                for (var j = 0; j < dGuids.Count; j++)
                {
                    if (resourceMapEntities[i].guid == dGuids[j])
                    {
                        targets.Add(resourceMapEntities[i].gameObject);
                    }
                }
            }
            return targets.ToArray();
        }
    }

}

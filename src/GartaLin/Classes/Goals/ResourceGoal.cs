/*
 * Goal met when the resource manager holds at least the configured amount of one resource type,
 * read from the first entry of param_0.
 */
using System;
using System.Collections.Generic;
using GartaLin.Services;
using GartaLin.Utils;
using UniRx;
using uFrame.Kernel;
using UnityEngine;

namespace GartaLin.Classes.Goals
{
    public class ResourceGoal : BaseGoal
    {
        protected Resource resource;

        public ResourceGoal(IniSectionAccessor accessor)
            : base(accessor)
        {
            resource = accessor.GetResources("param_0")[0];
        }

        public override bool IsComplete()
        {
            return uFrameKernel.Container.Resolve<ResourceManager>().GetCount(resource.Type) >= resource.Count;
        }

        public override string GetDescription()
        {
            var count = uFrameKernel.Container.Resolve<ResourceManager>().GetCount(resource.Type);

            // Shows progress capped at the target; for example, holding 7 of a required 5 gives
            // "current" 5 and "target" 5 in the header template.
            if (count > resource.Count)
                count = resource.Count;

            if (IsComplete())
            {
                count = resource.Count;
            }

            var dictionary = new Dictionary<string, string>();
            dictionary.Add("current", count.ToString());
            dictionary.Add("target", resource.Count.ToString());

            return Template._(header, dictionary);
        }

        public override GameObject[] GetTargets()
        {
            // Returns no targets, so attention targets come only from the "attention" list.
            return new GameObject[] { };
        }
    }

}

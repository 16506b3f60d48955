/*
 * Base class for level goals built from one ini section. It stores the id, showAfter and
 * translated header, and answers whether the goal is complete, which the base always reports as
 * false. Subclasses give the goal objects through GetTargets; the base version throws.
 * Highlighting is stateful: OnHighlightStart stores the targets, OnHighlightTick punches them
 * again, and OnHighlightStop resets them and forgets them. GetAttentionTargets merges the entities
 * listed under "attention" with GetTargets and caches the result.
 */
using System.Collections.Generic;
using System.Linq;
using GartaLin.Services;
using uFrame.Kernel;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GartaLin.Classes.Goals
{
    public class BaseGoal
    {
        public IniSectionAccessor accessor;
        public string showAfter;
        public string id;
        public string header;
        private GameObject[] highlighted;

        public BaseGoal(IniSectionAccessor accessor)
        {
            this.accessor = accessor;

            showAfter = accessor.GetString("showAfter", null);
            id = accessor.GetString("id");
            // The header is passed through TR._ once here, so GetDescription returns text that is
            // already translated.
            header = TR._(accessor.GetString("header"));
        }

        public virtual void OnEvent(string ev, params object[] data)
        {
        }
        
        /// <summary>
        /// By default, updating a goal only reports whether it is complete.
        /// </summary>
        public virtual bool Update() { return IsComplete(); }
        public virtual string GetDescription() { return header; }
        public virtual bool IsComplete() { return false; }
        public virtual void Stop()
        {
        }

        public virtual void OnHighlightTick()
        {
            if (highlighted != null)
            {
                foreach (var target in highlighted)
                {
                    // Destroyed Unity objects compare equal to null, so targets removed since the
                    // highlight started are skipped.
                    if (target != null)
                    {
                        target.SendMessage("PunchHighlight", SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }

        private GameObject[] attentionTargets;
        public virtual GameObject[] GetAttentionTargets(bool isUpdated = false)
        {
            // The cached array is returned unless the caller asks for a rebuild with isUpdated.
            if (attentionTargets != null && !isUpdated)
                return attentionTargets;
            var paramArray = accessor.GetStringArray("attention");
            var resourceMapEntities = Object.FindObjectsOfType<ResourceMapEntity>();

            var targets = new List<GameObject>();
            if (paramArray.Length > 0)
            {
                for (var i = 0; i < resourceMapEntities.Length; i++)
                {
                    // An entity is included when its guid appears anywhere in the "attention"
                    // list.
                    if (System.Array.IndexOf(paramArray, resourceMapEntities[i].guid) > -1)
                    {
                        targets.Add(resourceMapEntities[i].gameObject);
                    }
                }
            }

            targets.AddRange(GetTargets());
            attentionTargets = targets.ToArray();
            return attentionTargets;
        }


        public virtual GameObject[] GetTargets()
        {
            throw new System.NotImplementedException();
        }

        public virtual void OnHighlightStart()
        {
            // OnHighlightTick and OnHighlightStop later work on this stored array, not on a fresh
            // GetTargets call.
            highlighted = GetTargets();
            foreach (var target in highlighted)
            {
                target.SendMessage("SetHighlightAdditionalValue", 0.2f, SendMessageOptions.DontRequireReceiver);
                target.SendMessage("PunchHighlight", SendMessageOptions.DontRequireReceiver);
            }
        }

        public virtual void OnHighlightStop()
        {
            if (highlighted != null)
            {
                foreach (var target in highlighted)
                {
                    if (target != null)
                    {
                        target.SendMessage("SetHighlightAdditionalValue", 0.0f, SendMessageOptions.DontRequireReceiver);
                    }
                }
                highlighted = null;
            }
        }
    }
}

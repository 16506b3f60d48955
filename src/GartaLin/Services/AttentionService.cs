/*
 * Keeps the list of marked targets in step with the latest requested set. Show unmarks the targets
 * that left the set and marks the ones that joined it. HideAttentionCmd unmarks a single target. A
 * scene unload forgets every target without sending unmark messages. Highlight changes go out as
 * named messages, so a target with no receiver for them ignores them.
 */
using System.Collections.Generic;
using System.Linq;
using GartaLin.Interfaces;
using UniRx;
using uFrame.Kernel;
using UnityEngine;

namespace GartaLin.Services
{
    public class HideAttentionCmd
    {
        public IHintable target;
    }

    /// <summary>
    /// Marks the targets the next goal asks for, through their Highlighter, until they are worked
    /// (HideAttentionCmd) or another set is shown.
    /// </summary>
    public class AttentionService : SystemServiceMonoBehavior
    {
        public List<IHintable> targets = new List<IHintable>();

        public override void Setup()
        {
            base.Setup();
            this.OnEvent<HideAttentionCmd>().Subscribe(x => Hide(x.target));
            // The list is emptied without calling Mark, because the scene's objects are being
            // unloaded anyway.
            this.OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Unloaded).Subscribe(x => targets.Clear());
        }

        public void Show(List<IHintable> list)
        {
            // ToList copies the query first, because Hide removes from targets during this loop.
            foreach (var target in targets.Where(x => !list.Contains(x)).ToList())
            {
                Hide(target);
            }
            // The filter is evaluated lazily while targets grows, so a target listed twice is
            // added and marked only once.
            foreach (var target in list.Where(x => !targets.Contains(x)))
            {
                targets.Add(target);
                Mark(target, 0.2f);
            }
        }

        void Hide(IHintable target)
        {
            // Remove returns false for a target that is not marked, so no message is sent for it.
            if (targets.Remove(target))
            {
                Mark(target, 0f);
            }
        }

        static void Mark(IHintable target, float value)
        {
            // Every target must be a Component, or this cast fails.
            var component = (Component)target;
            component.SendMessage("SetHighlightAdditionalValue", value, SendMessageOptions.DontRequireReceiver);
            component.SendMessage("PunchHighlight", SendMessageOptions.DontRequireReceiver);
        }
    }
}

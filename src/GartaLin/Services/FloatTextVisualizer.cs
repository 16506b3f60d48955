/*
 * Shows short floating text labels taken from a pool and animated with iTween, and returns each
 * label to the pool when its tween completes. Setup registers the template and maps ShowFloatText
 * to ShowResources. iTween calls OnCompleteAnimationText on this object by name and passes it the
 * label. The entities list tracks labels that are still animating, so HideAll and a location
 * switch can stop their tweens and release them early, while a scene unload only forgets them.
 */
using System;
using System.Collections.Generic;
using GartaLin.Classes;
using UnityEngine;
using GartaLin.Classes.Goals;
using System.Linq;
using UniRx;
using uFrame.IOC;
using uFrame.Kernel;
using GartaLin.Components;
using GartaLin.Interfaces;

namespace GartaLin.Services
{
    public class FloatTextVisualizer : SystemServiceMonoBehavior
    {
        [Inject]
        public PoolService poolService;
        public FloatTextEntity original;
        /// <summary>
        /// Labels fetched but not yet released; every removal goes through OnCompleteAnimationText.
        /// </summary>
        List<FloatTextEntity> entities = new List<FloatTextEntity>();
        public override void Setup()
        {
            base.Setup();
            poolService.Register(original, 1);
            this.OnEvent<ShowFloatText>().Subscribe(x => ShowResources(x.text, x.position, x.time, x.punch));
            this.OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Unloaded).Subscribe(x =>
            {
                entities.Clear();
            });
            this.OnEvent<SwitchLocationCmd>().Subscribe(x =>
            {
                // Each pass removes entities[0] through OnCompleteAnimationText, which shortens
                // the list and ends the loop.
                while (entities.Count > 0)
                {
                    iTween.Stop(entities[0].gameObject);
                    OnCompleteAnimationText(entities[0]);
                }
            });
        }

        public void ShowResources(string text, Vector3 position, float time, bool punch)
        {
            FloatTextEntity entity = poolService.Fetch(original.name) as FloatTextEntity;
            // count stays 0, so the move below has a delay of 0 * 0.2 = 0 and rises by 0.5 + 0 *
            // 0.2 = 0.5.
            int count = 0;
            entity.Setup(text);
            entity.GetComponent<RectTransform>().localScale = Vector3.one;
            entity.GetComponent<RectTransform>().position = position;
            if (punch)
            {
                iTween.PunchPosition(entity.gameObject, iTween.Hash("y", 0.5f,
                                  "time", time,
                                  "oncompletetarget", this.gameObject,
                                  "oncomplete", "OnCompleteAnimationText",
                                  "oncompleteparams", entity));
            }
            else
            {
                iTween.MoveAdd(entity.gameObject, iTween.Hash("delay", count * 0.2f,
                                  "y", 0.5f + count * 0.2f,
                                  "time", time,
                                  "oncompletetarget", this.gameObject,
                                  "oncomplete", "OnCompleteAnimationText",
                                  "oncompleteparams", entity));
            }
            entities.Add(entity);
        }

        public void HideAll()
        {
            // Walks backwards because each call below removes the current element from entities.
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                iTween.Stop(entities[i].gameObject);
                OnCompleteAnimationText(entities[i]);
            }
        }

        /// <summary>
        /// Takes object because iTween passes oncompleteparams untyped, and it keeps this exact
        /// name so the oncomplete message can find it.
        /// </summary>
        public void OnCompleteAnimationText(object entity)
        {
            entities.Remove(entity as FloatTextEntity);
            poolService.Release(entity as FloatTextEntity);
        }
    }
}

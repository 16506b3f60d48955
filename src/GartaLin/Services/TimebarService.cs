/*
 * Shows, updates and hides pooled progress bars for task targets in response to published
 * commands. Setup registers the bar prefab with the pool and subscribes to the three commands.
 * ShowMarker fetches a bar, places it at the target's bar position and adds it to a list. The
 * update and hide handlers act on the first bar whose target matches by reference. The list is
 * emptied when a scene unloads.
 */
using System.Collections.Generic;
using GartaLin.Classes;
using UnityEngine;
using GartaLin.Classes.Path;
using uFrame.IOC;
using uFrame.Kernel;
using GartaLin.Interfaces;
using System;
using UniRx;

namespace GartaLin.Services
{
    public class ShowTimeBarCmd
    {
        public ITaskTarget target;
    }

    public class HideTimeBarCmd
    {
        public ITaskTarget target;
    }

    public class UpdateTimebarProgressCmd
    {
        public ITaskTarget target;
        public float progress;
    }

    public class TimebarService : SystemServiceMonoBehavior
    {
        [Inject]
        public PoolService poolService;

        public TimebarEntity original;

        /// <summary>
        /// Bars currently shown, each matched to its target by reference; if a target was shown
        /// twice, only the first match is updated or hidden.
        /// </summary>
        private List<TimebarEntity> objects = new List<TimebarEntity>();

        public override void Setup()
        {
            base.Setup();
            
            // The pool key is the prefab's name, which ShowMarker uses again when fetching.
            poolService.Register(original, 1);

            this.OnEvent<ShowTimeBarCmd>().Subscribe(x =>
            {
                ShowMarker(x.target);
            });

            this.OnEvent<HideTimeBarCmd>().Subscribe(x =>
            {
                HideMarker(x.target);
            });

            this.OnEvent<UpdateTimebarProgressCmd>().Subscribe(x =>
            {
                UpdateProgress(x.target, x.progress);
            });
            
            // On unload the tracking is only forgotten; these bars are not released to the pool
            // here.
            this.OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Unloaded)
                .Subscribe(x => { objects.Clear(); });
        }

        void UpdateProgress(ITaskTarget target, float progress)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].target == target)
                {
                    objects[i].UpdateProgress(progress);
                    break;
                }
            }
        }
        
        void ShowMarker(ITaskTarget target)
        {
            TimebarEntity bar = poolService.Fetch(original.name) as TimebarEntity;
            bar.transform.position = target.GetProgressBarPosition();
            bar.target = target;
            objects.Add(bar);
        }

        void HideMarker(ITaskTarget target)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].target == target)
                {
                    poolService.Release(objects[i]);
                    // RemoveAt inside the loop is fine because the break right after it stops
                    // iteration before indices shift.
                    objects.RemoveAt(i);
                    break;
                }
            }
        }
    }
}

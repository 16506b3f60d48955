/*
 * Shows, hides and briefly flashes markers over task targets on bus commands, taking marker
 * objects from the pool service and releasing them back to it. The markers list holds the live
 * marker of each target. ShowMarker reuses a target's marker when it has one, and HideMarker takes
 * it out of the list and releases it. An error marker hides itself after errorTime seconds, unless
 * it has been hidden or shown as a normal marker in the meantime. A scene unload empties the list
 * without calling Release.
 */
using System.Collections;
using System.Collections.Generic;
using GartaLin.Classes;
using UniRx;
using uFrame.IOC;
using uFrame.Kernel;
using UnityEngine;

namespace GartaLin.Services
{
    /// <summary>
    /// isNormal false shows the order marker of a task queued behind blockers.
    /// </summary>
    public class ShowTaskMarkerCmd
    {
        public ITaskTarget target;
        public bool isNormal = true;
    }

    public class HideTaskMarkerCmd
    {
        public ITaskTarget target;
    }

    public class ShowTaskMarkerErrorCmd
    {
        public ITaskTarget target;
    }

    /// <summary>
    /// Keeps one pooled marker per target, numbered with the task's place in the queue.
    /// </summary>
    public class TaskMarkerService : SystemServiceMonoBehavior
    {
        [Inject]
        public PoolService poolService;

        public TaskMarkerEntity original;

        /// <summary>
        /// Seconds an error marker stays before it hides itself.
        /// </summary>
        public float errorTime = 1f;

        private List<TaskMarkerEntity> markers = new List<TaskMarkerEntity>();

        public override void Setup()
        {
            base.Setup();
            // Registers the prefab with the pool, so this must run before any show command, since
            // ShowMarker fetches by the prefab's pool name.
            poolService.Register(original, 1);

            this.OnEvent<ShowTaskMarkerCmd>().Subscribe(x => { ShowMarker(x.target, x.isNormal, false); });
            this.OnEvent<HideTaskMarkerCmd>().Subscribe(x => { HideMarker(x.target); });
            this.OnEvent<ShowTaskMarkerErrorCmd>().Subscribe(x =>
            {
                // An error marker is the non-normal kind with isError set, and the coroutine
                // started here hides it later.
                StartCoroutine(HideError(ShowMarker(x.target, false, true)));
            });
            this.OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Unloaded)
                .Subscribe(x => { markers.Clear(); });
        }

        public void SetMarkerIndex(Task task, int index)
        {
            // The marker is matched by the task's target. Nothing happens when that target has no
            // marker.
            var marker = markers.Find(x => x.target == task.target);
            if (marker != null)
            {
                marker.SetIndex(index);
            }
        }

        /// <summary>
        /// A target already showing a marker keeps it and only changes its kind.
        /// </summary>
        private TaskMarkerEntity ShowMarker(ITaskTarget target, bool isNormal, bool isError)
        {
            var marker = markers.Find(x => x.target == target);
            if (marker == null)
            {
                marker = poolService.Fetch(original.GetPoolName()) as TaskMarkerEntity;
                marker.target = target;
                markers.Add(marker);
            }
            // Position and kind are set again on every show, for an existing marker as well as a
            // new one.
            marker.transform.position = target.GetTaskMarkerPosition();
            marker.isNormal = isNormal;
            marker.isError = isError;
            return marker;
        }

        private void HideMarker(ITaskTarget target)
        {
            var marker = markers.Find(x => x.target == target);
            if (marker != null)
            {
                markers.Remove(marker);
                poolService.Release(marker);
            }
        }

        private IEnumerator HideError(TaskMarkerEntity marker)
        {
            yield return new WaitForSeconds(errorTime);
            // A marker hidden in the meantime, or shown again as a normal marker, is left alone.
            if (markers.Contains(marker) && marker.isError)
            {
                HideMarker(marker.target);
            }
        }
    }
}

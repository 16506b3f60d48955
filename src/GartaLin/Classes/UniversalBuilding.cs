/*
 * Building variant that spawns copies of a given worker on CopyWorkerCmd and destroys all of them
 * on RemoveWorkersCmd. It also ties one WORKER-type worker to the BONUS_WORKER spell. Copies are
 * parented under the scene object named "root", marked as being in the additional location, and
 * registered only after the player leaves the main location. After each add, and after the removal
 * of a single worker, maxSlotValue is recounted as the number of WORKER-type entries in allworkers
 * before the icons are rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using UniRx;
using uFrame.Kernel;
using GartaLin.Interfaces;
using UnityEngine.UI;
using GartaLin.Utils;
using GartaLin.Services;

namespace GartaLin.Classes
{
    public class CopyWorkerCmd
    {
        public GameObject GameObject;
    }

    public class RemoveWorkersCmd
    {
    }

    public class UniversalBuilding : LivingBuilding
    {
        /// <summary>
        /// Offset from the building's position, used only as the entry point of slot 3.
        /// </summary>
        [SerializeField, HideInInspector]
        protected Vector3 _specialEnterPoint;

        public override void OnLevelInitialize()
        {
            base.OnLevelInitialize();

            this.OnEvent<CopyWorkerCmd>().Subscribe(x =>
            {
                CreateCopyWorker(x.GameObject);
            });

            this.OnEvent<RemoveWorkersCmd>().Subscribe(x =>
            {
                StartCoroutine(RemoveAllWorker());
            });
        }

        protected override void OnBonusEvents()
        {
            // Read once from the prefab when the subscriptions are made; with no prefab or no
            // WorkerEntity on it, the type stays WORKER and the spell handlers below act.
            WorkerEntity.eWorkerType provideWorkerType = WorkerEntity.eWorkerType.WORKER;
            if (workerPrefab != null && workerPrefab.GetComponent<WorkerEntity>() != null)
            {
                provideWorkerType = workerPrefab.GetComponent<WorkerEntity>().workerType;
            }

            this.OnEvent<OnSpellStartedEvent>().Subscribe(x =>
            {
                if (x.spellType == eSpellType.BONUS_WORKER && provideWorkerType == WorkerEntity.eWorkerType.WORKER)
                {
                    isAdditionalWorkerActive = true;
                }
            });

            this.OnEvent<OnSpellStoppedEvent>().Subscribe(x =>
            {
                if (x.spellType == eSpellType.BONUS_WORKER && provideWorkerType == WorkerEntity.eWorkerType.WORKER)
                {
                    // Only a worker granted while the spell was active is taken away, and nothing
                    // happens when allworkers is empty.
                    if (isAdditionalWorkerActive)
                    {
                        if (allworkers.Count == 0)
                            return;

                        // Removal is asynchronous: the coroutine waits until that worker is idle,
                        // while the flag clears at once.
                        StartCoroutine(RemoveWorker(allworkers.First(y => y.workerType == WorkerEntity.eWorkerType.WORKER)));
                        isAdditionalWorkerActive = false;
                    }
                }
            });
        }

        /// <summary>
        /// Polls once per frame until the worker is free and carries nothing, then drops it from
        /// workers and destroys it; a busy worker stays until its current job ends.
        /// </summary>
        protected override IEnumerator RemoveWorker(WorkerEntity entity)
        {
            bool workerNotRemoved = true;
            while (workerNotRemoved)
            {
                if (entity.IsFree() && !entity.IsCarryingAnything())
                {
                    if (workers.Contains(entity))
                        workers.Remove(entity);

                    DestroyWorker(entity);
                    workerNotRemoved = false;
                    RebuildIcons();
                }

                yield return new WaitForEndOfFrame();
            }
            maxSlotValue = allworkers.Where(y => y.workerType == WorkerEntity.eWorkerType.WORKER).ToArray().Length;
            RebuildIcons();
        }

        public List<WorkerEntity> GetWorkers()
        {
            return allworkers;
        }

        int _numSlot;
        public void CreateCopyWorker(GameObject go)
        {
            WorkerEntity prefabWorker = go.GetComponent<WorkerEntity>();
            // Copies of the building's own worker type always take slot 0; every other type takes
            // the next counter value, so the first, second and third such copies get 1, 2 and 3,
            // and the third enters at the special point.
            int numSlot = ((workerType != prefabWorker.workerType) ? ++_numSlot : 0);
            var newWorkerGO = GameObject.Instantiate(go, GetEntryPoint(numSlot), Quaternion.identity);
            // An object named root must exist in the scene; the copy is re-parented under it.
            newWorkerGO.transform.parent = GameObject.Find("root").transform;
            WorkerEntity entity = newWorkerGO.GetComponent<WorkerEntity>();
            entity.home = this;
            entity.homeSlot = numSlot;
            entity.workerStatus = WorkerEntity.eWorkerStatus.FREE;
            entity.Show();
            // Registration waits in a coroutine, but the worker joins allworkers at once.
            StartCoroutine(RegisterWorkerDelay(entity));
            allworkers.Add(entity);
            if (entity.isNeedHideHome)
                entity.EnterHome();
            entity.LoadConfig();
            entity.SetSkinIndex(skinIdx);
			entity.Location = LocationService.ELocation.AdditionalLocation;
            maxSlotValue = allworkers.Where(y => y.workerType == WorkerEntity.eWorkerType.WORKER).ToArray().Length;
			RebuildIcons();
        }

        protected IEnumerator RegisterWorkerDelay(WorkerEntity entity)
        {
            var locationService = uFrameKernel.Container.Resolve<LocationService>();
            // Holds the RegisterWorkerCmd until the current location is no longer the main one.
            yield return new WaitWhile(() => locationService.GetLocation() == LocationService.ELocation.MainLocation);
            Publish(new RegisterWorkerCmd() { worker = entity });
        }

        /// <summary>
        /// The loop ends only once allworkers is empty, so each DestroyWorker call must take its
        /// worker out of that list; all copies go in one frame, then one end-of-frame wait follows.
        /// </summary>
        protected IEnumerator RemoveAllWorker()
        {
            while (allworkers.Count > 0)
            {
                DestroyWorker(allworkers[0]);
            }
            yield return new WaitForEndOfFrame();
        }
            
        public override void DestroyWorker(WorkerEntity worker)
        {
            base.DestroyWorker(worker);
            // Besides the base cleanup, the worker's whole GameObject is destroyed.
            Destroy(worker.gameObject);
        }

        public override Vector3 GetEntryPoint(int idx)
        {
            // Index 3 maps _specialEnterPoint into world space, e.g. offset (0,0,2) at building
            // (5,0,5) gives (5,0,7); other indices use the base point.
            if (idx == 3)
            {
                return _specialEnterPoint + transform.position;
            }
            return base.GetEntryPoint(idx);
        }
    }
}

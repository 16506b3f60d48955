/*
 * Houses workers of the prefab's type. At level start it spawns enough of them to match the
 * building's level, and it spawns one more on each level increase. Workers entering and leaving
 * update the list of those inside. The slot icons show how many slots exist and how many are
 * occupied. A bonus-worker spell adds a temporary worker and removes it again when the spell
 * stops, but only once that worker is idle and carrying nothing. allworkers tracks every worker
 * belonging to this building, while workers holds only those currently inside.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using GartaLin.Components;
using GartaLin.Services;
using uFrame.Kernel;

namespace GartaLin.Classes
{
    public class LivingBuilding : BaseBuilding
    {
        protected List<WorkerEntity> workers = new List<WorkerEntity>();
        protected List<WorkerEntity> allworkers = new List<WorkerEntity>();

        public GameObject workerPrefab;
        protected UIClipSlot[] slots;
        /// <summary>
        /// Slot high-water mark: the largest number of workers seen inside, lowered back to the
        /// level after a bonus worker is removed.
        /// </summary>
        protected int maxSlotValue;

        protected bool isAdditionalWorkerActive = false;
        protected WorkerEntity bonusWorker;

        public int skinIdx;

        public override void Awake()
        {
            base.Awake();
            // Slots must be collected before RebuildIcons, which iterates over them.
            slots = GetComponentsInChildren<UIClipSlot>();
            RebuildIcons();
        }

        public override void OnLevelInitialize()
        {
            base.OnLevelInitialize();
            // Counts existing workers of the same type that have no home or live here, and creates
            // only the difference: at level 3 with 1 existing worker, two are created.
            for (int existingCount = FindObjectsOfType<WorkerEntity>().Where(x => x.workerType == workerPrefab.GetComponent<WorkerEntity>().workerType && (x.home == null || x.home == this)).Count(), j = 0; j < level - existingCount; j++)
            {
                CreateWorker(j);
            }
            OnBonusEvents();
        }

        protected virtual void OnBonusEvents()
        {
            // Falls back to WORKER when the prefab or its component is missing, so the bonus
            // handlers still subscribe.
            WorkerEntity.eWorkerType workerType = WorkerEntity.eWorkerType.WORKER;
            if (workerPrefab != null && workerPrefab.GetComponent<WorkerEntity>() != null)
                workerType = workerPrefab.GetComponent<WorkerEntity>().workerType;

            this.OnEvent<OnSpellStartedEvent>().Subscribe(x =>
            {
                if (x.spellType == eSpellType.BONUS_WORKER && workerType == WorkerEntity.eWorkerType.WORKER)
                {
                    // The bonus worker is kept, so the stop handler removes it even when workers
                    // were added since.
                    CreateWorker(allworkers.Count);
                    bonusWorker = allworkers.Last();
                    isAdditionalWorkerActive = true;
                }
            });

            this.OnEvent<OnSpellStoppedEvent>().Subscribe(x =>
            {
                if (x.spellType == eSpellType.BONUS_WORKER && workerType == WorkerEntity.eWorkerType.WORKER)
                {
                    StartCoroutine(RemoveWorker(bonusWorker));
                    isAdditionalWorkerActive = false;
                }
            });
        }

        protected virtual IEnumerator RemoveWorker(WorkerEntity entity)
        {
            var workerNotRemoved = true;
            // Polls every frame until the worker is free and empty-handed, so a busy bonus worker
            // finishes its job before it disappears.
            while (workerNotRemoved)
            {
                if (entity.IsFree() && !entity.IsCarryingAnything())
                {
                    if (workers.Contains(entity))
                    {
                        workers.Remove(entity);
                    }
                    DestroyWorker(entity);
                    workerNotRemoved = false;
                    RebuildIcons();
                }
                yield return new WaitForEndOfFrame();
            }
            if (maxSlotValue > level)
            {
                maxSlotValue = level;
            }
            RebuildIcons();
        }

        protected virtual void CreateWorker(int i)
        {
            var worker = Instantiate(
                workerPrefab,
                GetEntryPoint(),
                Quaternion.identity);
            // New workers are parented under the scene object named "root".
            worker.transform.parent = GameObject.Find("root").transform;
            worker.GetComponent<WorkerEntity>().home = this;
            worker.GetComponent<WorkerEntity>().homeSlot = 0;
            Publish(new RegisterWorkerCmd() { worker = worker.GetComponent<WorkerEntity>() });
            if (worker.GetComponent<WorkerEntity>().isNeedHideHome)
            {
                worker.GetComponent<WorkerEntity>().EnterHome();
            }
            worker.GetComponent<WorkerEntity>().LoadConfig();
            worker.GetComponent<WorkerEntity>().SetSkinIndex(skinIdx);
            allworkers.Add(worker.GetComponent<WorkerEntity>());
        }

        public virtual void DestroyWorker(WorkerEntity worker)
        {
            Publish(new UnRegisterWorkerCmd() { worker = worker });
            RebuildIcons();
            allworkers.Remove(worker);
            // Workers are deactivated, not destroyed, after being unregistered.
            worker.gameObject.SetActive(false);
        }

        public override void OnLevelIncrease()
        {
            base.OnLevelIncrease();
            CreateWorker(level - 1);
        }

        public void EnterWorker(WorkerEntity worker)
        {
            if (workers.IndexOf(worker) < 0)
            {
                workers.Add(worker);
            }
            if (allworkers.IndexOf(worker) < 0)
            {
                allworkers.Add(worker);
            }
            // maxSlotValue only grows here, so it records the most workers that have been inside
            // at once.
            maxSlotValue = maxSlotValue < workers.Count ? workers.Count : maxSlotValue;
            RebuildIcons();
        }

        public bool ExitWorker(WorkerEntity worker)
        {
            var result = workers.Remove(worker);
            RebuildIcons();
            return result;
        }

        public virtual void RebuildIcons()
        {
            // Visible slots equal the larger of maxSlotValue and the level, plus one while a bonus
            // worker is active. Enabled slots equal the workers inside. At level 2 with a bonus
            // and one worker inside, slots 0 to 2 show and only slot 0 is lit.
            for (var i = 0; i < slots.Length; i++)
            {
                var lvl = isAdditionalWorkerActive ? level + 1 : level;
                if (i < Mathf.Max(maxSlotValue, lvl))
                {
                    slots[i].ToggleVisible(true);
                    slots[i].ToggleEnabled(i < workers.Count);
                }
                else
                {
                    slots[i].ToggleVisible(false);
                }
            }
        }

        public bool CanProvideWorker(WorkerEntity.eWorkerType workerType)
        {
            if (workerPrefab != null)
            {
                // ALLWORKERS matches any building that has a prefab; otherwise the types must be
                // equal.
                if (workerPrefab.GetComponent<WorkerEntity>().workerType == workerType || workerType == WorkerEntity.eWorkerType.ALLWORKERS)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetSkin(int i)
        {
            foreach (var worker in allworkers)
            {
                worker.SetSkinIndex(i);
            }
        }
    }
}

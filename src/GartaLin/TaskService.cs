/*
 * Keeps the list of work tasks, decides whether a target may get a new task, and hands pending
 * tasks to free workers each frame. A push request runs through resource, path, worker and target
 * checks, publishing a hint and a sound on the first failure. On success it adds one Task per
 * worker slot and deducts the required resources. Path checks rate a route from a home building as
 * clear (PENDING), blocked by fewer than three objects that already have live tasks (ORDER), or
 * UNAVAILABLE. Update re-checks running tasks after a completion or cancellation, assigns workers
 * and drops ended tasks; switching location cancels every task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GartaLin.Classes;
using GartaLin.Classes.Path;
using GartaLin.Interfaces;
using GartaLin.Services;
using uFrame.IOC;
using uFrame.Kernel;
using UniRx;
using UnityEngine;

namespace GartaLin
{
    public class TaskService : SystemServiceMonoBehavior
    {
        /// <summary>
        /// Can hold several Task objects for one target, one per worker slot; finished and
        /// cancelled tasks stay here until Update removes them.
        /// </summary>
        public List<Task> taskList = new List<Task>();
        /// <summary>
        /// Found by type on game scene load or by EnsureMainBuildingIsFounded; path checks return
        /// UNAVAILABLE or false while it is null.
        /// </summary>
        private MainBuilding mainBuilding;
        private UniversalBuilding _universalBuilding;
        /// <summary>
        /// True while on the additional location; it selects which workers CheckAvalibleAllWorkers
        /// counts and which building GetSourceHomeForTarget falls back to.
        /// </summary>
        private bool _isDungeon = false;

        [Inject]
        public ResourceManager resourceManager;

        [Inject]
        public WorkerManager workerManager;

        [Inject]
        public LevelRuleController levelRuleController;

        [Inject]
        public PathService pathService;

        [Inject]
        public TaskMarkerService taskMarkerService;

        /// <summary>
        /// Set whenever a task completes or is cancelled, so the next Update re-checks running
        /// tasks against the current paths.
        /// </summary>
        private bool isNeedCheckOrders;

        /// <summary>
        /// Each building is looked up only while its field is null, so repeated calls cost nothing
        /// once both are found.
        /// </summary>
        public void EnsureMainBuildingIsFounded()
        {
            if (mainBuilding == null)
            {
                mainBuilding = FindObjectOfType<MainBuilding>();
            }
            
            if (_universalBuilding == null)
            {
                _universalBuilding = FindObjectOfType<UniversalBuilding>();
            }
        }

        public override void Setup()
        {
            this.OnEvent<PushTaskCmd>().Subscribe(x =>
            {
                // result is written only on success; on failure it keeps whatever value the
                // command already carried.
                if (TryPushTask(x.taskTarget))
                {
                    x.result = true;
                }
            });
            this.OnEvent<CancelTaskCmd>().Subscribe(x => { TryCancelTask(x.taskTarget); });
            
            // Returns the first task in the list for the target, which may be a finished or
            // cancelled one that Update has not removed yet.
            this.OnEvent<RequestTaskCmd>().Subscribe(x => { x.result = GetTaskForTarget(x.taskTarget); });

            this.OnEvent<EventTaskCompleted>()
                .Subscribe(x => { isNeedCheckOrders = true; });
            
            this.OnEvent<SceneLoaderEvent>().Where(x => x.SceneRoot is GameScene && x.State == SceneState.Loaded)
                .Subscribe(x =>
                {
                    mainBuilding = FindObjectOfType<MainBuilding>();
                    _universalBuilding = FindObjectOfType<UniversalBuilding>();
                });

            this.OnEvent<GoToAdditionalLocationCmd>().Subscribe(x =>
            {
                // TryCancelTask only changes task status and never removes from taskList, so
                // iterating with ForEach here is not disturbed; removal happens later in Update.
                _isDungeon = true;
                
                taskList.ForEach(y => TryCancelTask(y.target));
            });
            
            this.OnEvent<GoToMainLocationCmd>().Subscribe(x =>
            {
                _isDungeon = false;
                
                taskList.ForEach(y => TryCancelTask(y.target));
            });
            
            this.OnEvent<SwitchLocationCmd>().Subscribe(x => {});
        }

        /// <summary>
        /// Returns the task's 1-based position among RUNNING and PENDING tasks, or 0 if it is in
        /// another state or not listed. Example: for the list [FINISHED, RUNNING A, PENDING B], A
        /// gets 1 and B gets 2.
        /// </summary>
        public int GetTaskIndex(Task task)
        {
            int count = 0;

            for (int i = 0; i < taskList.Count; i++)
            {

                if (taskList[i].status == Task.eTaskStatus.RUNNING || taskList[i].status == Task.eTaskStatus.PENDING)
                {
                    if (taskList[i] == task)
                    {
                        return count + 1;
                    }
                    count++;

                }
            }
            
            return 0;
        }

        public void Update()
        {
            // Nothing runs until the uFrame kernel is loaded.
            if (uFrameKernel.IsKernelLoaded)
            {
                if (isNeedCheckOrders)
                {
                    isNeedCheckOrders = false;
                    
                    // A running task whose route has become clear moves to PENDING if its target
                    // allows the transition; a route that became UNAVAILABLE cancels the target.
                    for (int i = 0; i < taskList.Count; i++)
                    {
                        Task task = taskList[i];
                        if (task.status == Task.eTaskStatus.RUNNING)
                        {
                            eAvailableStatus pathStatus = GetPathAvailableStatus(task.target);
                            if (pathStatus == eAvailableStatus.PENDING)
                            {
                                if (task.target.CanTransiteToPending())
                                {
                                    task.Pending();
                                }
                            }
                            else if (pathStatus == eAvailableStatus.UNAVAILABLE)
                            {
                                TryCancelTask(task.target);
                                // TryCancelTask sets isNeedCheckOrders again, so the rest of the
                                // list is re-checked on the next frame.
                                break;
                            }
                        }
                    }
                }
                
                for (int i = 0; i < taskList.Count; i++)
                {
                    Task task = taskList[i];

                    // Markers are refreshed every frame because indices change as tasks start,
                    // finish or are cancelled.
                    taskMarkerService.SetMarkerIndex(task, GetTaskIndex(task));
                    
                    if (task.status == Task.eTaskStatus.PENDING)
                    {
                        WorkerEntity.eWorkerType workerType = task.target.GetWorkerType();
                        // A pending task waits in the list until a free worker of its type exists;
                        // the nearest free one then starts it.
                        if (workerManager.IsHaveFreeWorker(workerType))
                        {
                            WorkerEntity freeWorker = workerManager.GetNearestFreeWorker(workerType, task.target);
                            if (freeWorker != null)
                            {
                                freeWorker.StartTask(task);
                            }
                        }
                    }
                    // At most one ended task is removed per frame; the break keeps the index valid
                    // after RemoveAt, and later tasks get their marker and worker pass on the next
                    // frame.
                    if (task.status == Task.eTaskStatus.FINISHED || task.status == Task.eTaskStatus.CANCELLED)
                    {
                        taskList.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure returns false: existing task,
        /// resources, path, worker count, all-workers reachability, then the target's own
        /// OnTryPushTask. With simulate set, every check, hint and the target's OnTryPushTask still
        /// run, but no task is created and no resources are taken.
        /// </summary>
        public bool TryPushTask(ITaskTarget taskTarget, bool simulate = false)
        {
            // Cleared when either the path or the target reports ORDER; the value is passed to
            // each new Task's constructor.
            bool isPending = true;
            
            // Any task for this target still in the list blocks a new push, even a finished one
            // that has not been removed yet.
            if (GetTaskForTarget(taskTarget) != null)
            {
                return false;
            }
            
            if (!CheckRequireResources(taskTarget))
            {
                Resource[] notEnoughResources = GetNotEnoughResources(taskTarget);
                
                Publish(new ShowHintCmd()
                {
                    target = taskTarget.GetGameObject().GetComponent<IHintable>(),
                    overrideHeader = TR._("game.message.noresources"),
                    overrideRequire = notEnoughResources,
                    workerType = taskTarget.GetWorkerType(),
                    showDescription = false,
                    click = true,
                    showProduce = false,
                    showWillProduce = false,
                    headerColor = new Color(0.7372549f, 0.043137256f, 0.043137256f)
                });

                SoundManager.GetInstance().PlaySound("impossible_task");

                // Providers able to produce the missing resources are highlighted so the player
                // can see where to get them.
                HighlightResourceProviders(notEnoughResources);

                return false;
            }
            
            eAvailableStatus pathAvailableStatus = GetPathAvailableStatus(taskTarget);
            // An ORDER route is accepted only when the target allows ordering; otherwise it fails
            // like a missing path.
            if (pathAvailableStatus == eAvailableStatus.UNAVAILABLE || (pathAvailableStatus == eAvailableStatus.ORDER && !taskTarget.CanOrderTask()))
            {
                Path path = GetPathToTarget(taskTarget);
                
                Publish(new ShowHintCmd()
                {
                    target = taskTarget.GetGameObject().GetComponent<IHintable>(),
                    overrideHeader = TR._("game.message.nopath"),
                    workerType = taskTarget.GetWorkerType(),
                    showRequire = false,
                    click = true,
                    showDescription = false,
                    showProduce = false,
                    showWillProduce = false,
                    headerColor = new Color(0.7372549f, 0.043137256f, 0.043137256f)
                });
                
                SoundManager.GetInstance().PlaySound("impossible_task");
                
                // When the path has a blocker, that object gets a scale punch, the failing path is
                // shown and an arrow points at it.
                GameObject blocker = path != null ? path.GetBlockerObject() : null;
                
                if (blocker != null)
                {
                    iTween.PunchScale(blocker,
                        iTween.Hash("amount", Vector3.one * 0.3f));
                    
                    Publish(new ShowErrorPathCmd()
                    {
                        path = path
                    });
                    
                    Publish(new ShowArrowCmd()
                    {
                        target = blocker.GetComponent<IHintable>()
                    });
                }

                return false;
            }

            if (pathAvailableStatus == eAvailableStatus.ORDER)
            {
                isPending = false;
            }
            
            if (!CheckRequireWorkers(taskTarget))
            {
                // The header about needing more workers is used when some workers of the type
                // exist or the type is CITIZEN; otherwise the hint shows the requirement instead.
                if (workerManager.IsHaveWorkers(taskTarget.GetWorkerType()) || taskTarget.GetWorkerType() == WorkerEntity.eWorkerType.CITIZEN)
                {
                    Publish(new ShowHintCmd()
                    {
                        target = taskTarget.GetGameObject().GetComponent<IHintable>(),
                        overrideHeader = TR._("game.message.needmoreworkers"),
                        workerType = taskTarget.GetWorkerType(),
                        showRequire = false,
                        click = true,
                        showDescription = false,
                        showProduce = false,
                        showWillProduce = false,
                        headerColor = new Color(0.7372549f, 0.043137256f, 0.043137256f)
                    });
                    
                    SoundManager.GetInstance().PlaySound("impossible_task");
                    
                    HighlightWorkerProviders(taskTarget.GetWorkerType());
                }
                else
                {
                    Publish(new ShowHintCmd()
                    {
                        target = taskTarget.GetGameObject().GetComponent<IHintable>(),
                        workerType = taskTarget.GetWorkerType(),
                        showRequire = true,
                        showDescription = false,
                        showProduce = false,
                        click = true,
                        showWillProduce = false,
                        headerColor = new Color(0.7372549f, 0.043137256f, 0.043137256f)
                    });
                    
                    SoundManager.GetInstance().PlaySound("impossible_task");

                    HighlightWorkerProviders(taskTarget.GetWorkerType());
                }

                // With no worker of the type known to the manager, arrows point at every
                // WorkerEntity in the scene whose type matches.
                if (!workerManager.IsHaveWorkers(taskTarget.GetWorkerType()))
                {
                    WorkerEntity[] freeDudes = FindObjectsOfType<WorkerEntity>();

                    foreach (WorkerEntity freeDude in freeDudes)
                    {
                        if(freeDude.workerType == taskTarget.GetWorkerType())
                            Publish(new ShowArrowCmd()
                            {
                                position = freeDude.GetHintPosition()
                            });                        
                    }
                }

                return false;
            }
            
            if (!CheckAvalibleAllWorkers(taskTarget))
            {
                Publish(new ShowHintCmd()
                {
                    target = taskTarget.GetGameObject().GetComponent<IHintable>(),
                    overrideHeader = TR._("game.message.needfreeworkers"),
                    workerType = taskTarget.GetWorkerType(),
                    showRequire = false,
                    click = true,
                    showDescription = false,
                    showProduce = false,
                    showWillProduce = false,
                    headerColor = new Color(0.7372549f, 0.043137256f, 0.043137256f)
                });
                
                SoundManager.GetInstance().PlaySound("impossible_task");

                return false;
            }
            
            // The target decides last: UNAVAILABLE aborts without a hint, and ORDER clears
            // isPending.
            eAvailableStatus taskTargetAvailableStatus = taskTarget.OnTryPushTask();
            if (taskTargetAvailableStatus == eAvailableStatus.UNAVAILABLE)
            {
                return false;
            }
            else if (taskTargetAvailableStatus == eAvailableStatus.ORDER)
            {
                isPending = false;
            }

            if (!simulate)
            {
                Publish(new AchievementCounterEvent()
                {
                    ev = "TASK_CREATED",
                    count = 1
                });

                Publish(new ShowFloatResources()
                {
                    resources = taskTarget.GetRequire(), 
                    position = taskTarget.GetPosition(),
                    color = new Color(1, 0.2509804f, 0.2509804f),
                    prefix = "-"
                });
                
                // One Task per worker slot, with slot indices 0 to count minus 1, each carrying
                // the full requirement; only slot 0 refunds it on cancel. Example: a worker count
                // of 3 adds tasks with slots 0, 1 and 2.
                for (int i = 0; i < taskTarget.GetWorkerCount(); i++)
                {
                    SoundManager.GetInstance().PlaySound("assign");

                    taskList.Add(new Task(taskTarget, i, taskTarget.GetRequire(), isPending));
                }


                // Resources are deducted once for the whole target, matching the single refund
                // that slot 0 makes.
                Publish(new PopResourcesCmd(){resources = taskTarget.GetRequire()});
                
                Publish(new EventTaskCreated(){target = taskTarget});
            }
            
            return true;
        }

        /// <summary>
        /// Adds one task directly, skipping every check and any resource deduction, then moves it
        /// to pending. Its slot index is 1, so TryCancelTask refunds nothing for it.
        /// </summary>
        public void PushTask(ITaskTarget taskTarget, bool isPending = false)
        {
            SoundManager.GetInstance().PlaySound("assign");
            
            Task currentTask = new Task(taskTarget, 1, taskTarget.GetRequire(), isPending, true);
            taskList.Add(currentTask);
            currentTask.Pending();
        }

        /// <summary>
        /// True if any RUNNING task's target uses the given worker type.
        /// </summary>
        public bool IsHaveOrderedTask(WorkerEntity.eWorkerType workerType)
        {
            for (int i = 0; i < taskList.Count; i++)
            {
                if (taskList[i].status == Task.eTaskStatus.RUNNING && taskList[i].target.GetWorkerType() == workerType)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Cancels every active task of the target and refunds lockedResources only from slot 0, so
        /// a multi-slot target is refunded once. Tasks in PREPARING or WAITING_OTHERS also make
        /// their workers cancel, while FINISHED and already cancelled tasks are left alone. Nothing
        /// is removed from taskList here.
        /// </summary>
        public void TryCancelTask(ITaskTarget taskTarget)
        {
            Task[] tasks = GetTasksForTarget(taskTarget);
            
            foreach (Task t in tasks)
            {
                if (t.status == Task.eTaskStatus.PENDING || t.status == Task.eTaskStatus.RUNNING)
                {
                    if (t.slotIndex == 0)
                    {
                        Publish(new PushResourcesCmd(){resources = t.lockedResources});
                    }
                    
                    t.Cancelled();
                    
                    Publish(new EventTaskCancelled(){target = taskTarget});

                    isNeedCheckOrders = true;
                } 
                else if (t.status == Task.eTaskStatus.PREPARING || t.status == Task.eTaskStatus.WAITING_OTHERS)
                {
                    if (t.slotIndex == 0)
                    {
                        Publish(new PushResourcesCmd(){resources = t.lockedResources});
                    }
                    
                    t.Cancelled();
                    
                    Publish(new EventTaskCancelled(){target = taskTarget});
                    
                    foreach (WorkerEntity worker in workerManager.GetWorkersForTask(t))
                    {
                        worker.CancelTask();
                    }
                    isNeedCheckOrders = true;
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first task whose target matches by reference, or null.
        /// </summary>
        public Task GetTaskForTarget(ITaskTarget taskTarget)
        {
            for (int i = 0; i < taskList.Count; i++)
            {
                if (taskList[i].target == taskTarget)
                {
                    return taskList[i];
                }
            }

            return null;
        }
        
        public Task[] GetTasksForTarget(ITaskTarget taskTarget)
        {
            return taskList.Where(x => x.target == taskTarget).ToArray();
        }
        
        public bool CheckRequireResources(ITaskTarget target)
        {
            return resourceManager.HasResources(target.GetRequire());
        }

        public bool CheckRequireWorkers(ITaskTarget target)
        {
            return workerManager.IsHaveWorkers(target.GetWorkerType(), target.GetWorkerCount());
        }
        
        /// <summary>
        /// True when enough workers of the type exist and the worker that GetWorker returns has
        /// skin index 1.
        /// </summary>
        public bool CheckRequireSword(ITaskTarget target)
        {
            return workerManager.IsHaveWorkers(target.GetWorkerType(), target.GetWorkerCount()) && workerManager.GetWorker(target.GetWorkerType()).GetSkinIndex() == 1;
        }

        public bool CheckAvalibleWorkers(ITaskTarget target)
        {
            return workerManager.IsHaveFreeWorker(target.GetWorkerType());
        }

        public bool CheckAvalibleAllWorkers(ITaskTarget target)
        {
            // Only ALLWORKERS targets are checked; every other worker type passes at once.
            if (target.GetWorkerType() != WorkerEntity.eWorkerType.ALLWORKERS)
            {
                return true;
            }
            
            // Workers come from the universal building itself when it is the target, otherwise
            // from the whole manager.
            List<WorkerEntity> workers = target is UniversalBuilding ? ((UniversalBuilding)target).GetWorkers() : workerManager.GetAllWorkers();

            foreach (WorkerEntity w in workers)
            {
                // Citizens are skipped for buildings with an exit, and workers of the other location
                // always.
                if ((target is UniversalBuildingWithExit && w.workerType == WorkerEntity.eWorkerType.CITIZEN) || (w.Location == LocationService.ELocation.AdditionalLocation) != _isDungeon)
                {
                    continue;
                }
            
                eAvailableStatus status = GetPathAvailableStatus(w.gameObject, target.GetGameObject());
                // Each counted worker needs a clear route to the target; a route that rates only
                // ORDER fails just like UNAVAILABLE.
                if (status == eAvailableStatus.UNAVAILABLE || status == eAvailableStatus.ORDER)
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Picks the start point for target path checks: a free worker's home if there is one, else
        /// the building of the current location, so that building's field must already be set.
        /// </summary>
        public GameObject GetSourceHomeForTarget(ITaskTarget target)
        {
            WorkerEntity freeWorker = workerManager.GetFreeWorker(target.GetWorkerType());

            if (freeWorker != null && freeWorker.home != null)
            {
                // Если есть свободные рабочие, то выбираем дом одного из них
                return freeWorker.home.gameObject;
            }
            
            if( _isDungeon)
            {
                // Если мы на доп локации и нет свободных рабочих, то выбираем дом на доп локации
                return _universalBuilding.gameObject;
            }
            else
            {
                // Если мы на основной локации и нет свободных рабочих, то выбираем дом на основной локации
                return mainBuilding.gameObject;
            }
        }
        

        /// <summary>
        /// Null or invalid paths are UNAVAILABLE and unblocked ones PENDING. A blocked path is
        /// ORDER only with fewer than 3 blockers, each an ITaskTarget whose task exists and is not
        /// cancelled. Example: with two blockers, one having a running task and one with no task,
        /// the result is UNAVAILABLE.
        /// </summary>
        public eAvailableStatus GetPathAvailableStatus(Path path)
        {
            if (path == null || !path.IsValid())
            {
                return eAvailableStatus.UNAVAILABLE;
            }
        
            if (!path.IsBlocked())
            {
                return eAvailableStatus.PENDING;
            }
            
            List<GameObject> blockers = path.GetAllBlockerObjects();
                
            bool isOrder = blockers.Count < 3;

            if (isOrder)
            {
                foreach (GameObject blocker in blockers)
                {
                    ITaskTarget blockerTaskTarget = blocker.GetComponent<ITaskTarget>();
                    if (blockerTaskTarget != null)
                    {
                        Task blockerTask = GetTaskForTarget(blockerTaskTarget);
                        if (blockerTask == null || blockerTask.status == Task.eTaskStatus.CANCELLED)
                        {
                            isOrder = false;
                            break;
                        }
                    }
                    else
                    {
                        isOrder = false;
                        break;
                    }
                }
            }

            return isOrder
                ? eAvailableStatus.ORDER
                : eAvailableStatus.UNAVAILABLE;
        }

        /// <summary>
        /// Same rules, but the path comes from a PathRequestEvent whose result a handler fills
        /// during Publish, and a blocker that is the destination itself needs no task of its own.
        /// </summary>
        public eAvailableStatus GetPathAvailableStatus(GameObject from, GameObject to)
        {
            PathRequestEvent pathRequestEvent = new PathRequestEvent() {from = from, to = to};
            Publish(pathRequestEvent);
            
            if (pathRequestEvent.result == null || !pathRequestEvent.result.IsValid())
            {
                return eAvailableStatus.UNAVAILABLE;
            }
        
            if (!pathRequestEvent.result.IsBlocked())
            {
                return eAvailableStatus.PENDING;
            }
            
            List<GameObject> blockers = pathRequestEvent.result.GetAllBlockerObjects();

            bool isOrder = blockers.Count < 3;

            if (isOrder)
            {
                foreach (GameObject blocker in blockers)
                {
                    ITaskTarget blockerTaskTarget = blocker.GetComponent<ITaskTarget>();
                    if (blockerTaskTarget != null)
                    {
                        Task blockerTask = GetTaskForTarget(blockerTaskTarget);
                        if (blockerTaskTarget.GetGameObject() != to)
                        {
                            if (blockerTask == null || blockerTask.status == Task.eTaskStatus.CANCELLED)
                            {
                                isOrder = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        isOrder = false;
                        break;
                    }
                }
            }
            
            return isOrder
                ? eAvailableStatus.ORDER
                : eAvailableStatus.UNAVAILABLE;
        }
        
        /// <summary>
        /// Same rules for the route from GetSourceHomeForTarget to the target. The main or
        /// universal building is always PENDING, a blocker that is the target itself is ignored,
        /// and an unknown mainBuilding gives UNAVAILABLE.
        /// </summary>
        public eAvailableStatus GetPathAvailableStatus(ITaskTarget target)
        {
            if (mainBuilding == null)
            {
                return eAvailableStatus.UNAVAILABLE;
            }

            if (mainBuilding.gameObject == target.GetGameObject() || (_universalBuilding != null && _universalBuilding.gameObject == target.GetGameObject()))
                return eAvailableStatus.PENDING;
            
            Path path = pathService.PathRequest(
                GetSourceHomeForTarget(target),
                target.GetGameObject()
            );

            if (path == null || !path.IsValid())
            {
                return eAvailableStatus.UNAVAILABLE;
            }
        
            if (!path.IsBlocked())
            {
                return eAvailableStatus.PENDING;
            }
            
            List<GameObject> blockers = path.GetAllBlockerObjects();
                
            bool isOrder = blockers.Count < 3;

            if (isOrder)
            {
                foreach (GameObject blocker in blockers)
                {
                    ITaskTarget blockerTaskTarget = blocker.GetComponent<ITaskTarget>();
                    if (blockerTaskTarget != null)
                    {
                        Task blockerTask = GetTaskForTarget(blockerTaskTarget);
                        if (blockerTaskTarget != target)
                        {
                            if (blockerTask == null || blockerTask.status == Task.eTaskStatus.CANCELLED)
                            {
                                isOrder = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        isOrder = false;
                        break;
                    }
                }
            }

            return isOrder
                ? eAvailableStatus.ORDER
                : eAvailableStatus.UNAVAILABLE;
        }
        
        /// <summary>
        /// Boolean route check used by IsAvailable; it logs an error and returns false while
        /// mainBuilding is unknown, and the main building itself always passes.
        /// </summary>
        public bool CheckPathForTarget(ITaskTarget target)
        {
            if (mainBuilding == null)
            {
                Debug.LogError("[taskservice] MainBuilding not found");
                return false;
            }
            
            if (mainBuilding.gameObject == target.GetGameObject())
                return true;

            return pathService.PathIsValidAndUnblocked(
                    GetSourceHomeForTarget(target),
                    target.GetGameObject()
                );
            
        }

        /// <summary>
        /// Returns the first blocker on the route from the source home to the target, or null when
        /// no path or no main building exists.
        /// </summary>
        public GameObject GetPathBarrier(ITaskTarget target)
        {
            if (mainBuilding == null)
            {
                return null;
            }

            PathRequestEvent p = new PathRequestEvent()
            {
                from = GetSourceHomeForTarget(target),
                to = target.GetGameObject()
            };
            Publish(p);
            Path path = p.result;

            return path != null ? path.GetBlockerObject() : null;
        }
        
        /// <summary>
        /// Same request as GetPathBarrier, but it returns the whole path; TryPushTask uses it to
        /// show the failing route.
        /// </summary>
        public Path GetPathToTarget(ITaskTarget target)
        {
            if (mainBuilding == null)
            {
                return null;
            }

            PathRequestEvent p = new PathRequestEvent()
            {
                from = GetSourceHomeForTarget(target),
                to = target.GetGameObject()
            };
            Publish(p);
            return p.result;
        }

        /// <summary>
        /// True when every task of the target is WAITING_OTHERS; a target with no tasks in the list
        /// also gives true.
        /// </summary>
        public bool IsAllWaiting(ITaskTarget target)
        {
            for (int i = 0; i < taskList.Count; i++)
            {
                if (taskList[i].target == target)
                {
                    if (taskList[i].status != Task.eTaskStatus.WAITING_OTHERS)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// As IsAllWaiting, but RUNNING tasks also count; an empty match gives true.
        /// </summary>
        public bool IsAllWaitingOrRunning(ITaskTarget target)
        {
            for (int i = 0; i < taskList.Count; i++)
            {
                if (taskList[i].target == target)
                {
                    if (taskList[i].status != Task.eTaskStatus.WAITING_OTHERS && taskList[i].status != Task.eTaskStatus.RUNNING)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        Resource[] GetNotEnoughResources(ITaskTarget target)
        {
            return resourceManager.GetNotEnoughResources(target.GetRequire());
        }

        /// <summary>
        /// Every provider able to produce the resources is highlighted; those that could take a
        /// task right now also get PunchUp.
        /// </summary>
        public void HighlightResourceProviders(Resource[] resources)
        {
            ResourceMapEntity[] providers = FindObjectsOfType<ResourceMapEntity>();

            for (int i = 0; i < providers.Length; i++)
            {
                if (providers[i].CanProduce(resources))
                {
                    providers[i].SendMessage("PunchHighlight", SendMessageOptions.DontRequireReceiver);
                    
                    if (IsAvailable(providers[i]))
                    {
                        providers[i].PunchUp();
                    }
                }
            }
        }

        /// <summary>
        /// Three probes through InputService: the centre of each 2D collider must hit the target
        /// object itself. The target position and the task marker position pass if any object at
        /// all lies under them.
        /// </summary>
        public bool IsClickable(ITaskTarget target)
        {
            GameObject gameObject = target.GetGameObject();
            
            Collider2D[] colliders = gameObject.GetComponentsInChildren<Collider2D>();

            for (int i = 0; i < colliders.Length; i++)
            {
                if (uFrameKernel.Container.Resolve<InputService>(null, false).GetObjectUnder(colliders[i].bounds.center) ==
                    gameObject)
                {
                    return true;
                }
            }

            bool hintableTargetPosition =
                uFrameKernel.Container.Resolve<InputService>(null, false).GetObjectUnder(target.GetPosition()) != null;

            if (hintableTargetPosition)
            {
                return true;
            }

            hintableTargetPosition = uFrameKernel.Container.Resolve<InputService>(null, false)
                    .GetObjectUnder(target.GetTaskMarkerPosition()) != null;

            if (hintableTargetPosition)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Unlike IsAvailable, a FINISHED task still in the list does not block, and an ORDER route
        /// comes back as ORDER when the target allows ordering, otherwise UNAVAILABLE.
        /// </summary>
        public virtual eAvailableStatus GetAvailableStatus(ITaskTarget target)
        {
            var task = GetTaskForTarget(target);
            
            bool hardAvailable = (task == null || task.status == Task.eTaskStatus.FINISHED) && target.IsWorkAvailable() &&
                                 CheckRequireResources(target) && 
                                 CheckRequireWorkers(target) && 
                                 CheckAvalibleAllWorkers(target);

            if (!hardAvailable)
            {
                return eAvailableStatus.UNAVAILABLE;
            }
            
            eAvailableStatus pathAvailableStatus = GetPathAvailableStatus(target);

            if (pathAvailableStatus == eAvailableStatus.ORDER && !target.CanOrderTask())
            {
                return eAvailableStatus.UNAVAILABLE;
            }

            return pathAvailableStatus;
        }

        /// <summary>
        /// Stricter check: the target must have no task in the list at all, and the route must pass
        /// CheckPathForTarget rather than the three-way rating.
        /// </summary>
        public virtual bool IsAvailable(ITaskTarget target)
        {
            return GetTaskForTarget(target) == null && 
                   target.IsWorkAvailable() &&
                   CheckRequireResources(target) &&
                   CheckRequireWorkers(target) &&
                   CheckPathForTarget(target) &&
                   CheckAvalibleAllWorkers(target);
        }
        
        /// <summary>
        /// Bot variant: adds IsWorkAvailableForBot and leaves out CheckAvalibleAllWorkers.
        /// </summary>
        public virtual bool IsAvailableForBot(ITaskTarget target)
        {
            return GetTaskForTarget(target) == null && target.IsWorkAvailable() && target.IsWorkAvailableForBot() &&
                   CheckRequireResources(target) &&
                   CheckRequireWorkers(target) &&
                   CheckPathForTarget(target);
        }

        /// <summary>
        /// Every living building that can provide the worker type gets a highlight message;
        /// receivers without a handler are ignored.
        /// </summary>
        public void HighlightWorkerProviders(WorkerEntity.eWorkerType workerType)
        {
            LivingBuilding[] providers = FindObjectsOfType<LivingBuilding>();

            for (int i = 0; i < providers.Length; i++)
            {
                if (providers[i].CanProvideWorker(workerType))
                {
                    providers[i].SendMessage("PunchHighlight", SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        
        public void HighlightSword()
        {
            // The button is found by the object name "sword"; if none exists, nothing happens.
            GameObject swordButton = GameObject.Find("sword");

            if (swordButton)
            {
                swordButton.SendMessage("PunchHighlight", SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}

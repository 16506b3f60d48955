/*
 * Keeps the registered workers and answers queries about them by type. Register and unregister
 * commands fill and empty the list, and a scene unload clears it. Every query filters through
 * GetWorkers. GetNearestFreeWorker asks for paths over the bus: it publishes a PathRequestEvent
 * and reads its result right after, so it relies on a handler filling the result during Publish.
 */
using System.Collections.Generic;
using System.Linq;
using GartaLin.Classes;
using UniRx;
using uFrame.Kernel;

namespace GartaLin.Services
{
    public class RegisterWorkerCmd
    {
        public WorkerEntity worker;
    }

    public class UnRegisterWorkerCmd
    {
        public WorkerEntity worker;
    }

    /// <summary>
    /// The registered workers; ALLWORKERS matches a worker of every type.
    /// </summary>
    public class WorkerManager : SystemServiceMonoBehavior
    {
        private List<WorkerEntity> workers = new List<WorkerEntity>();

        public override void Setup()
        {
            base.Setup();
            this.OnEvent<RegisterWorkerCmd>().Subscribe(x =>
            {
                // Registering a worker twice is ignored, so each worker is listed once.
                if (!workers.Contains(x.worker))
                {
                    workers.Add(x.worker);
                }
            });
            this.OnEvent<UnRegisterWorkerCmd>().Subscribe(x => { workers.Remove(x.worker); });
            this.OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Unloaded)
                .Subscribe(x => { workers.Clear(); });
        }

        private IEnumerable<WorkerEntity> GetWorkers(WorkerEntity.eWorkerType type)
        {
            // The query is lazy and runs against the current list each time it is used.
            return workers.Where(x => type == WorkerEntity.eWorkerType.ALLWORKERS || x.workerType == type);
        }

        public bool IsHaveWorkers(WorkerEntity.eWorkerType type)
        {
            return GetWorkers(type).Any();
        }

        public bool IsHaveWorkers(WorkerEntity.eWorkerType type, int count)
        {
            // E.g. with two workers of the type, a count of 3 gives false. A count of 0 or less is
            // always true.
            return GetWorkers(type).Count() >= count;
        }

        public WorkerEntity GetWorker(WorkerEntity.eWorkerType type)
        {
            return GetWorkers(type).FirstOrDefault();
        }

        public bool IsHaveFreeWorker(WorkerEntity.eWorkerType type)
        {
            return GetFreeWorker(type) != null;
        }

        public WorkerEntity GetFreeWorker(WorkerEntity.eWorkerType type)
        {
            // Gives the first free worker in registration order, not the nearest one.
            return GetWorkers(type).FirstOrDefault(x => x.IsFree());
        }

        /// <summary>
        /// The free worker with the shortest clear path to the target; null when no free worker can
        /// reach it.
        /// </summary>
        public WorkerEntity GetNearestFreeWorker(WorkerEntity.eWorkerType type, ITaskTarget target)
        {
            WorkerEntity nearest = null;
            // Starting at MaxValue lets the first reachable worker win. The strict < keeps the
            // earlier worker on a tie.
            float length = float.MaxValue;
            foreach (var worker in GetWorkers(type).Where(x => x.IsFree()))
            {
                var request = new PathRequestEvent() { from = worker.gameObject, to = target.GetGameObject() };
                Publish(request);
                // A worker whose path is invalid or blocked is skipped.
                if (request.result.IsValid() && !request.result.IsBlocked() && request.result.GetLength() < length)
                {
                    nearest = worker;
                    length = request.result.GetLength();
                }
            }
            return nearest;
        }

        public List<WorkerEntity> GetAllWorkers()
        {
            // A copy, so callers can change it without touching the registry.
            return new List<WorkerEntity>(workers);
        }

        public WorkerEntity[] GetWorkersForTask(Task task)
        {
            return workers.Where(x => x.GetCurrentTask() == task).ToArray();
        }

        public WorkerEntity[] GetWorkersForTaskTarget(ITaskTarget target)
        {
            // Workers without a task are skipped before their task's target is read.
            return workers.Where(x => x.GetCurrentTask() != null && x.GetCurrentTask().target == target).ToArray();
        }
    }
}

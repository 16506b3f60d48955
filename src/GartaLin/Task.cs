using uFrame.Kernel;

namespace GartaLin
{
    /// <summary>
    /// One worker's share of a job on a target. Only the job's lead (slot 0, or a task pushed
    /// alone) tells the target its status changes and publishes the completion, so a job for
    /// several workers reports once.
    /// </summary>
    public class Task
    {
        public enum eTaskStatus
        {
            NONE,
            FREE,
            PENDING,
            PREPARING,
            WAITING_OTHERS,
            RUNNING,
            FINISHED,
            CANCELLED,
            DONE
        }

        public ITaskTarget target;
        public int slotIndex;
        public Resource[] lockedResources;
        public eTaskStatus status = eTaskStatus.NONE;
        public bool isLead;

        private bool isTaken;

        /// <summary>
        /// A task that is not pending is an order queued behind blockers: it waits as RUNNING while
        /// its target shows the order marker (FREE).
        /// </summary>
        public Task(ITaskTarget target, int slotIndex, Resource[] resources, bool isPending, bool isAlone = false)
        {
            this.target = target;
            this.slotIndex = slotIndex;
            lockedResources = resources;
            isLead = slotIndex == 0 || isAlone;

            if (isPending)
            {
                Pending();
            }
            else
            {
                status = eTaskStatus.RUNNING;
                if (isLead)
                {
                    target.OnTaskStatus(eTaskStatus.FREE);
                }
            }
        }

        /// <summary>
        /// A task a worker has taken stays with it: its RUNNING means worked, not an order whose
        /// path has cleared.
        /// </summary>
        public void Pending()
        {
            if (!isTaken)
            {
                SetStatus(eTaskStatus.PENDING);
            }
        }

        public void Preparing()
        {
            isTaken = true;
            SetStatus(eTaskStatus.PREPARING);
        }

        public void WaitingOthers()
        {
            SetStatus(eTaskStatus.WAITING_OTHERS);
        }

        public void Running()
        {
            SetStatus(eTaskStatus.RUNNING);
        }

        public void Complete()
        {
            SetStatus(eTaskStatus.FINISHED);
            if (isLead)
            {
                uFrameKernel.Instance.Publish(new EventTaskCompleted() { target = target });
            }
        }

        public void Cancelled()
        {
            SetStatus(eTaskStatus.CANCELLED);
        }

        private void SetStatus(eTaskStatus newStatus)
        {
            status = newStatus;
            if (isLead)
            {
                target.OnTaskStatus(newStatus);
            }
        }
    }

    public class PushTaskCmd
    {
        public ITaskTarget taskTarget;
        public bool result;
    }

    public class CancelTaskCmd
    {
        public ITaskTarget taskTarget;
    }

    public class RequestTaskCmd
    {
        public ITaskTarget taskTarget;
        public Task result;
    }

    public class EventTaskCreated
    {
        public ITaskTarget target;
    }

    public class EventTaskCancelled
    {
        public ITaskTarget target;
    }

    public class EventTaskCompleted
    {
        public ITaskTarget target;
    }
}

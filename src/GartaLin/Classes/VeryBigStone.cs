/*
 * A resource that workers reach through extra entry points and a per-order count of arriving
 * workers. Indices 0 to 2 go to the base class, while 3 and higher read a local offset from
 * _specialEnterPoints and add the object's position. SetupPreTask must run before SetupTask,
 * because SetupTask picks the move target from the count that SetupPreTask raises.
 */
using UnityEngine;
using GartaLin.Classes.CharacterActions;

namespace GartaLin.Classes
{
    public class VeryBigStone : ResourceMapEntity
    {
        private int _currentCountWorker;
        private int _assignedWorkerCount;

        [HideInInspector]
        [SerializeField]
        private Vector3[] _specialEnterPoints = new Vector3[2];

        public override Vector3 GetEntryPoint(int idx)
        {
            if (idx >= 3)
            {
                // For example, idx 4 reads element 1, so with two stored points only 3 and 4 map
                // to a point.
                return _specialEnterPoints[idx - 3] + transform.position;
            }
            return base.GetEntryPoint(idx);
        }

        public override bool HaveEntryPoint(int idx)
        {
            if (idx >= 3)
            {
                int index = idx - 3;
                // A zero vector means the point is unset.
                if (index >= 0 && index < _specialEnterPoints.Length)
                    return _specialEnterPoints[index] != Vector3.zero;
                else
                    return false;
            }
            else
            {
                return base.HaveEntryPoint(idx);
            }
        }

        public override void SetupTask(Brain brain)
        {
            // After the first SetupPreTask the count is 1, so the first worker moves to entry 0
            // and the second to entry 1.
            int entryPoint = _currentCountWorker;
            brain.PushTask(new CharacterTaskMoveTo(GetGameObject(), entryPoint - 1, true));
            brain.PushTask(new CharacterFakeInteractionTask(this));
        }

        public override void SetupPreTask(Brain brain)
        {
            _currentCountWorker += 1;
        }

        public int GetCurrentCountWorker()
        {
            // Returns the count raised by AssignedWorker, not the one that SetupPreTask raises.
            return _assignedWorkerCount;
        }

        public void AssignedWorker()
        {
            _assignedWorkerCount += 1;
        }

        public override void OnTaskStatus(Task.eTaskStatus taskStatus)
        {
            base.OnTaskStatus(taskStatus);
            // A new order counts its workers and their entry points from the start again.
            if (taskStatus == Task.eTaskStatus.PENDING)
            {
                _currentCountWorker = 0;
                _assignedWorkerCount = 0;
            }
        }
    }
}

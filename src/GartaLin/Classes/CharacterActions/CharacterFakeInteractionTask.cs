/*
 * A brain task for workers sharing one interaction on a VeryBigStone. Start reads the current
 * worker count as this worker's slot before registering it, so the first worker gets slot 0. Only
 * slot 0 reports status and progress, plays the sound and forwards animator events. Each extra
 * worker cuts 5 from the effective duration, and the task also ends once the target is
 * deactivated.
 */
using UnityEngine;

namespace GartaLin.Classes.CharacterActions
{
    public class CharacterFakeInteractionTask : BrainTask
    {
        private int _slot = -1;
        private float currentInteractCount;


        VeryBigStone _target;
        float timeout;
        float maxTimeout;

        MapEntity.eVirtualSortingLayer defaultVirtualSortingLayer;

        public CharacterFakeInteractionTask(VeryBigStone target)
        {
            _target = target;
        }

        public override bool Update()
        {
            // With an interact count of 20 and 3 workers, the offset is 10 and the effective
            // maximum is 10. Progress is 1 − (timeout − 10) / 10, and the task finishes when
            // timeout reaches 10.
            var maxTimeoutSum = maxTimeout - ((_target.GetCurrentCountWorker() - 1) * 5);
            if (_slot == 0)
            {
                _target.OnTaskProgress(1.0f - (timeout - ((_target.GetCurrentCountWorker() - 1) * 5)) / maxTimeoutSum);
            }
            // Interaction speed scales the countdown: at speed 2 the timer drains twice as fast.
            timeout -= Time.deltaTime * character.GetInteractionSpeed();
            
            return timeout - ((_target.GetCurrentCountWorker() - 1) * 5) <= 0 || !_target.GetGameObject().activeSelf;
        }

        public override void Start()
        {
            // Returns without base.Start when the target is inactive. Update then ends the task
            // because the target is inactive.
            if (!_target.GetGameObject().activeSelf) return;
            base.Start();

            defaultVirtualSortingLayer = character.sortingLayer;

            currentInteractCount = _target.GetInteractCount();
            timeout = currentInteractCount;
            maxTimeout = timeout;
            character.GetComponent<Animator>().SetFloat("action_idx", _target.GetInteractAction());
            character.GetComponent<Animator>().SetBool("action", true);
            character.mover.LookAt(_target.GetPosition());
            // The slot is read before AssignedWorker, so it is the number of workers already
            // present.
            _slot = _target.GetCurrentCountWorker();

            _target.AssignedWorker();

            if (_slot == 0)
            {
                _target.OnTaskStatus(Task.eTaskStatus.RUNNING);


                //play sound of interaction
                string soundKey = _target.GetInteractSoundKey();
                eSoundMode soundMode = _target.GetInteractSoundMode();
                if (!string.IsNullOrEmpty(soundKey))
                {
                    // A ONE_SHOT sound lasts the interaction time; a LOOP sound loops.
                    GartaLin.Services.SoundManager.GetInstance().PlaySound(_target.GetPosition(), soundKey, soundMode == eSoundMode.LOOP, soundMode == eSoundMode.ONE_SHOT ? timeout : -1);
                }
            }

        }

        public override void SendEvent(string ev)
        {
            // Events are ignored once the target is inactive.
            if (!_target.GetGameObject().activeSelf) return;
            base.SendEvent(ev);
            if (_target != null && _slot == 0)
            {
                _target.OnWorkerAnimatorEvent(ev);
            }
        }


        public override void Stop()
        {
            base.Stop();
            // Restores the sorting layer saved in Start.
            character.sortingLayer = defaultVirtualSortingLayer;
            //task finished
            if(_slot == 0)
            { 
                _target.OnTaskStatus(Task.eTaskStatus.FINISHED);

                var produce = _target.GetProduce();
                var copy = new Resource[produce.Length];
                for (int i = 0; i < copy.Length; i++)
                {
                    copy[i] = produce[i].Clone();
                }
            }
            

            //End int action
            character.GetComponent<Animator>().SetBool("action", false);
            
        }
    }
}

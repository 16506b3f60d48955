/*
 * Holds a worker in the interaction pose at its current task's target until LocationService
 * reports ReturnMainLocation. Stop then gives the worker produce to carry, following the same
 * rules as CharacterInteractionTask. Start caches the task and resolves the services. Unlike the
 * other interaction tasks, animator events are forwarded whatever the slot.
 */
using GartaLin.Services;
using UnityEngine;

namespace GartaLin.Classes.CharacterActions
{
    public class CharacterWaitReturnOnLocation : BrainTask
    {
        private Task _task;
        
        private SpellService _spellService;
        private LocationService _locationService;

        MapEntity.eVirtualSortingLayer _defaultVirtualSortingLayer;

        public override bool Update()
        {
            // Polled every tick, so the task ends on the first frame the location matches.
            return _locationService.GetLocation() == LocationService.ELocation.ReturnMainLocation;
        }


        public override void Start()
        {
            base.Start();

            _defaultVirtualSortingLayer = character.sortingLayer;
            // Cached, so SendEvent and Stop keep using this task even if the character's current
            // task changes later.
            _task = character.GetCurrentTask();

            character.GetComponent<Animator>().SetFloat("action_idx", _task.target.GetInteractAction());
            character.GetComponent<Animator>().SetBool("action", true);
            character.mover.LookAt(_task.target.GetPosition());

            _spellService = uFrame.Kernel.uFrameKernel.Container.Resolve<SpellService>();
            _locationService = uFrame.Kernel.uFrameKernel.Container.Resolve<LocationService>();
        }

        public override void SendEvent(string ev)
        {
            base.SendEvent(ev);
            if (_task != null)
            {
                _task.target.OnWorkerAnimatorEvent(ev);
            }
        }


        public override void Stop()
        {
            base.Stop();
            character.sortingLayer = _defaultVirtualSortingLayer;
            //task finished
            if(_task.slotIndex == 0 && !(_task.target is BaseBuilding))
            {
                // Only slot 0 on a target that is not a BaseBuilding produces. The clones are
                // edited below instead of the entries returned by GetProduce.
                var produce = _task.target.GetProduce();
                var copy = new Resource[produce.Length];
                for (int i = 0; i < copy.Length; i++)
                {
                    copy[i] = produce[i].Clone();
                }

                //bag bonus
                if (_spellService.IsSpellRunning(eSpellType.BAG_BONUS))
                {
                    for (int i = 0; i < copy.Length; i++)
                    {
                        if (copy[i].Type == Resource.eType.FOOD || copy[i].Type == Resource.eType.GOLD || copy[i].Type == Resource.eType.MATERIALS)
                        {
                            // Adds spell.bag_bonus.count (default 1) to FOOD, GOLD and MATERIALS
                            // only. For example, 2 food becomes 3.
                            copy[i].Count += ConfigDatabase.instance.GetSection("globalsettings", "global").GetInt("spell.bag_bonus.count", 1);
                        }
                    }
                }

                // An empty produce list leaves the worker carrying nothing.
                if (copy != null && copy.Length > 0 && character is WorkerEntity)
                {
                    (character as WorkerEntity).SetCarrying(copy);
                }
            }
            

            //End int action
            character.GetComponent<Animator>().SetBool("action", false);
        }
    }
}

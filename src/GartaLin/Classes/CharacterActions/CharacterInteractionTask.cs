/*
 * Carries out the interaction for the character's current Task. Start takes the duration,
 * animation and sound from the target. Update reports progress and counts down, scaled by
 * interaction speed. Stop gives the worker a copy of the target's produce to carry, plus any
 * bag-bonus spell extra. Only the slot 0 worker plays the sound, forwards animator events and gets
 * produce. Workers at invisible-interact mines or producing mines are hidden for the duration.
 */
using GartaLin.Classes;
using GartaLin.Services;
using UnityEngine;

namespace GartaLin.Classes.CharacterActions
{
    public class CharacterInteractionTask : BrainTask
    {
        private float currentInteractCount;

        Task task;

        float timeout;
        float maxTimeout;

        private SpellService spellService;

        MapEntity.eVirtualSortingLayer defaultVirtualSortingLayer;

        public override bool Update()
        {
            // Progress is computed before the decrement, so the first frame reports 0 and it rises
            // toward 1.
            task.target.OnTaskProgress(1.0f - timeout / maxTimeout);

            timeout -= Time.deltaTime * character.GetInteractionSpeed();
            // With an interact count of 4 and speed 1, the task ends after about 4 seconds.
            return timeout <= 0;
        }


        public override void Start()
        {
            base.Start();

            defaultVirtualSortingLayer = character.sortingLayer;

            // The character's current Task must already be set when this task starts; it is cached
            // for Update, SendEvent and Stop.
            task = character.GetCurrentTask();
            currentInteractCount = task.target.GetInteractCount();
            timeout = currentInteractCount;
            maxTimeout = timeout;
            character.GetComponent<Animator>().SetFloat("action_idx", task.target.GetInteractAction());
            character.GetComponent<Animator>().SetBool("action", true);
            character.mover.LookAt(task.target.GetPosition());

            if (task.slotIndex == 0)
            {
                //play sound of interaction
                string soundKey = task.target.GetInteractSoundKey();
                eSoundMode soundMode = task.target.GetInteractSoundMode();
                if (!string.IsNullOrEmpty(soundKey))
                {
                    GartaLin.Services.SoundManager.GetInstance().PlaySound(task.target.GetPosition(), soundKey, soundMode == eSoundMode.LOOP, soundMode == eSoundMode.ONE_SHOT ? timeout : -1);
                }
            }

            spellService = uFrame.Kernel.uFrameKernel.Container.Resolve<SpellService>();

            // Hiding casts to WorkerEntity; Stop repeats the same test to show the worker again.
            if ((task.target is MineBuilding && (task.target as MineBuilding).isInvisibleInteract) || task.target is MineProducingBuilding)
            {
                (character as WorkerEntity).Hide();
            }

        }

        public override void SendEvent(string ev)
        {
            base.SendEvent(ev);
            if (task != null && task.slotIndex == 0)
            {
                task.target.OnWorkerAnimatorEvent(ev);
            }
        }


        public override void Stop()
        {
            base.Stop();
            character.sortingLayer = defaultVirtualSortingLayer;
            //task finished
            if(task.slotIndex == 0 && !(task.target is BaseBuilding))
            {
                // Only slot 0 on a target that is not a BaseBuilding produces. The clones are
                // edited below instead of the entries returned by GetProduce.
                var produce = task.target.GetProduce();
                var copy = new Resource[produce.Length];
                for (int i = 0; i < copy.Length; i++)
                {
                    copy[i] = produce[i].Clone();
                }

                //bag bonus
                if (spellService.IsSpellRunning(eSpellType.BAG_BONUS))
                {
                    for (int i = 0; i < copy.Length; i++)
                    {
                        // The bonus applies only to FOOD, GOLD and MATERIALS, with the amount from
                        // spell.bag_bonus.count (default 1). For example, 3 gold becomes 4.
                        if (copy[i].Type == Resource.eType.FOOD || copy[i].Type == Resource.eType.GOLD || copy[i].Type == Resource.eType.MATERIALS)
                        {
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

            // Matches the Hide in Start.
            if ((task.target is MineBuilding && (task.target as MineBuilding).isInvisibleInteract) || task.target is MineProducingBuilding)
            {
                (character as WorkerEntity).Show();
            }
        }
    }
}

/*
 * Walks a worker back to its home's entry point for its slot and finishes when the mover is idle,
 * entering the home if isNeedHideHome is set. A UniversalBuilding home is reached by position;
 * other homes by building and slot.
 */
using GartaLin.Components;
using UnityEngine;

namespace GartaLin.Classes.CharacterActions
{
    public class CharacterTaskReturnHome : BrainTask
    {
        public override bool Update()
        {
            var isNoTarget = !character.mover.IsHaveTarget();

            if (isNoTarget && (character as WorkerEntity).isNeedHideHome)
            {
                (character as WorkerEntity).EnterHome();
            }

            return (isNoTarget);
        }

        public override void Start()
        {
            base.Start();

            var pos = character.transform.position;

            var worker = (character as WorkerEntity);
            var slot = worker.homeSlot;

            var targetPos = worker.home.GetEntryPoint(slot);
            // Only the XY distance counts. A worker 0.1 units away gets no move order and finishes
            // on the next tick.
            if (((Vector2)pos - (Vector2)targetPos).magnitude > 0.15f)
            {
                if (!(worker.home is UniversalBuilding))
                {
                    character.mover.MoveTo(worker.home.gameObject, slot);
                }
                else
                {
                    character.mover.MoveTo(targetPos, false);
                }
            }
            
        }

        public override void Stop()
        {
            base.Stop();
        }
    }
}

/*
 * Issues the move order in Start, passing the slot and exclusion flag through. Finishes once the
 * mover no longer has a target.
 */
using GartaLin.Components;
using UnityEngine;

namespace GartaLin.Classes.CharacterActions
{
    public class CharacterTaskMoveTo : BrainTask
    {
        private GameObject target;
        private int slotIdx;
        private readonly bool _excluding;

        public CharacterTaskMoveTo(GameObject target, int slotIdx = 0, bool excluding = true)
        {
            this.target = target;
            this.slotIdx = slotIdx;
            _excluding = excluding;
        }

        public override void Start()
        {
            base.Start();
            character.mover.MoveTo(target, slotIdx, _excluding);
        }

        public override bool Update()
        {
            return !character.mover.IsHaveTarget();
        }
    }
}

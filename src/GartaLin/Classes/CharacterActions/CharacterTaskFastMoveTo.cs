/*
 * A MoveTo variant that applies a given mover speed and an animation speed of 3 while travelling.
 * Stop restores the saved mover speed and sets animation speed back to 1.
 */
using GartaLin.Components;
using UnityEngine;

namespace GartaLin.Classes.CharacterActions
{
    public class CharacterTaskFastMoveTo : CharacterTaskMoveTo
    {
        private readonly float _speed;

        public CharacterTaskFastMoveTo(GameObject gameObject, float speed, int slotIdx = 0) : base(gameObject, slotIdx)
        {
            _speed = speed;
        }

        private float _currentSpeed;

        public override void Start()
        {
            // Saved before base.Start issues the move, so Stop restores the speed the mover had
            // before.
            _currentSpeed = character.mover.speed;
            base.Start();
            character.mover.speed = _speed;
            character.animationSpeed = 3;
        }

        public override void Stop()
        {
            base.Stop();
            character.mover.speed = _currentSpeed;
            character.animationSpeed = 1;
        }
    }
}

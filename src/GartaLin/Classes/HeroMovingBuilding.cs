/*
 * Building that can be moved like a character, with a fixed animator speed of 1 and moveSpeed as
 * its current speed.
 */
using GartaLin.Interfaces;

namespace GartaLin.Classes
{
    public class HeroMovingBuilding : LivingBuilding, IMoveableCharacter
    {
        public float moveSpeed = 5f;

        public float GetAnimatorSpeed()
        {
            return 1;
        }

        public float GetCurrentSpeed()
        {
            return moveSpeed;
        }
    }
}

/*
 * Moves the character instantly to the other object's position in Start. It keeps the base Update,
 * so it finishes on the first tick.
 */
using GartaLin.Components;
using UnityEngine;

namespace GartaLin.Classes.CharacterActions
{
    public class CharacterTaskTeleportTo : BrainTask
    {
        private readonly GameObject _gameObject;

        public CharacterTaskTeleportTo(GameObject gameObject)
        { 
            _gameObject = gameObject;
        }

        public override void Start()
        {
            base.Start();
            character.transform.position = _gameObject.transform.position;
        }
    }
}

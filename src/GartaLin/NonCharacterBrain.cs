using UnityEngine;

namespace GartaLin
{
    /// <summary>
    /// Brain of a map object that is not a CharacterEntity; nothing gives it tasks, so it has none
    /// to run.
    /// </summary>
    public class NonCharacterBrain
    {
        public NonCharacterBrain(GameObject gameObject)
        {
        }

        public void Update()
        {
        }

        public void SendEvent(string ev)
        {
        }
    }
}

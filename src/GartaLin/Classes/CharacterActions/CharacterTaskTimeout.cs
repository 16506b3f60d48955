/*
 * Waits the given number of seconds using deltaTime; zero or a negative value finishes on the
 * first Update.
 */
using UnityEngine;

namespace GartaLin.Classes.CharacterActions
{
    public class CharacterTaskTimeout : BrainTask
    {
        float timeout;
        public CharacterTaskTimeout(float timeout)
        {
            this.timeout = timeout;
        }


        public override bool Update()
        {
            timeout -= Time.deltaTime;
            return timeout <= 0;
        }
    }
}

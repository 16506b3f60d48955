/*
 * Calls ExitHome on the worker in Start and finishes on the first Update.
 */
using UnityEngine;

namespace GartaLin.Classes.CharacterActions
{
    public class CharacterTaskExitHome : BrainTask
    {
        public override bool Update()
        {
            return true;
        }

        public override void Start()
        {
            base.Start();
            (character as WorkerEntity).ExitHome();
        }

        public override void Stop()
        {
            base.Stop();
        }
    }
}

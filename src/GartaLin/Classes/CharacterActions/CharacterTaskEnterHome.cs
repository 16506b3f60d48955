/*
 * Calls EnterHome on the worker in Start and finishes on the first Update.
 */
using UnityEngine;

namespace GartaLin.Classes.CharacterActions
{
    public class CharacterTaskEnterHome : BrainTask
    {
        public override bool Update()
        {
            return true;
        }

        public override void Start()
        {
            base.Start();
            (character as WorkerEntity).EnterHome();
        }

        public override void Stop()
        {
            base.Stop();
        }
    }
}

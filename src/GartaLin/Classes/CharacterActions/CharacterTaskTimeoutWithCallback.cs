/*
 * Waits the given seconds, then runs the action from Stop. Brain.Reset stops started tasks, so a
 * started task that is reset early also runs the action.
 */
using System;
using UnityEngine;

namespace GartaLin.Classes.CharacterActions
{
    public class CharacterTaskTimeoutWithCallback : BrainTask
    {
        private float _timeout;
        private Action _action;
        public CharacterTaskTimeoutWithCallback(float timeout, Action action)
        {
            _action = action;
            _timeout = timeout;
        }


        public override bool Update()
        {
            _timeout -= Time.deltaTime;
            return _timeout <= 0;
        }

        public override void Stop()
        {
            _action();
            base.Stop();
        }
    }
}

// Stand-in for PlayMaker: FsmState, a named state with its actions and its event transitions.
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
    public class FsmState
    {
        public readonly string Name;
        public readonly List<FsmStateAction> Actions = new List<FsmStateAction>();
        public readonly Dictionary<string, string> Transitions = new Dictionary<string, string>();

        public FsmState(string name)
        {
            Name = name;
        }

        public FsmState AddTransition(string eventName, string toState)
        {
            Transitions[eventName] = toState;
            return this;
        }
    }
}

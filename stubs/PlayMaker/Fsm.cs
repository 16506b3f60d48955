// Stand-in for PlayMaker: Fsm, the states of one PlayMakerFSM and the one that is active.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class Fsm
    {
        public const string FinishedEvent = "FINISHED";

        readonly List<FsmState> states = new List<FsmState>();
        readonly PlayMakerFSM owner;
        FsmState active;
        bool finishedSent;

        public Fsm(PlayMakerFSM owner)
        {
            this.owner = owner;
        }

        public GameObject GameObject { get { return owner.gameObject; } }
        public string ActiveStateName { get { return active == null ? null : active.Name; } }

        public FsmState AddState(string name, params FsmStateAction[] actions)
        {
            var state = new FsmState(name);
            foreach (var action in actions)
            {
                action.Fsm = this;
                state.Actions.Add(action);
            }
            states.Add(state);
            return state;
        }

        internal void Start()
        {
            foreach (var action in states.SelectMany(s => s.Actions)) action.Awake();
            // Enters the first state added, whereas PlayMaker enters the FSM's chosen start state.
            if (states.Count > 0) Enter(states[0]);
        }

        public void Event(string eventName)
        {
            if (active == null) return;
            string target;
            // Only the active state's own transitions are checked. PlayMaker also matches global
            // transitions.
            if (!active.Transitions.TryGetValue(eventName, out target)) return;
            foreach (var action in active.Actions) action.OnExit();
            Enter(states.First(s => s.Name == target));
        }

        void Enter(FsmState state)
        {
            active = state;
            finishedSent = false;
            foreach (var action in state.Actions) action.Finished = false;
            foreach (var action in state.Actions)
            {
                if (active != state) return;
                action.OnEnter();
            }
            CheckFinished(state);
        }

        internal void Update()
        {
            var state = active;
            if (state == null) return;
            foreach (var action in state.Actions)
            {
                if (active != state) return;
                if (!action.Finished) action.OnUpdate();
            }
            CheckFinished(state);
        }

        void CheckFinished(FsmState state)
        {
            if (active != state || finishedSent || state.Actions.Any(a => !a.Finished)) return;
            finishedSent = true;
            Event(FinishedEvent);
        }
    }
}

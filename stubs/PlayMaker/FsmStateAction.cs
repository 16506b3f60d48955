// Stand-in for PlayMaker: FsmStateAction, the base of the game's FSM actions.
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class FsmStateAction
    {
        public Fsm Fsm { get; internal set; }
        public GameObject Owner { get { return Fsm.GameObject; } }
        public bool Finished { get; internal set; }

        public void Finish()
        {
            Finished = true;
        }

        public virtual void Awake()
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnExit()
        {
        }
    }
}

// Stand-in for PlayMaker: FsmGameObject, an FSM variable holding a GameObject.
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class FsmGameObject : NamedVariable
    {
        public GameObject Value;

        public FsmGameObject()
        {
        }

        public FsmGameObject(string name) : base(name)
        {
        }

        public static implicit operator FsmGameObject(GameObject value)
        {
            return new FsmGameObject { Value = value };
        }
    }
}

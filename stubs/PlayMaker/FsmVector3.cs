// Stand-in for PlayMaker: FsmVector3, an FSM variable holding a Vector3.
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class FsmVector3 : NamedVariable
    {
        public Vector3 Value;

        public FsmVector3()
        {
        }

        public FsmVector3(string name) : base(name)
        {
        }

        public static implicit operator FsmVector3(Vector3 value)
        {
            return new FsmVector3 { Value = value };
        }
    }
}

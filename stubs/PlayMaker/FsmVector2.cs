// Stand-in for PlayMaker: FsmVector2, an FSM variable holding a Vector2.
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class FsmVector2 : NamedVariable
    {
        public Vector2 Value;

        public FsmVector2()
        {
        }

        public FsmVector2(string name) : base(name)
        {
        }

        public static implicit operator FsmVector2(Vector2 value)
        {
            return new FsmVector2 { Value = value };
        }
    }
}

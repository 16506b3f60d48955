// Stand-in for PlayMaker: FsmFloat, an FSM variable holding a float.

namespace HutongGames.PlayMaker
{
    public class FsmFloat : NamedVariable
    {
        public float Value;

        public FsmFloat()
        {
        }

        public FsmFloat(string name) : base(name)
        {
        }

        public static implicit operator FsmFloat(float value)
        {
            return new FsmFloat { Value = value };
        }
    }
}

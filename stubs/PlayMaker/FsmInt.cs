// Stand-in for PlayMaker: FsmInt, an FSM variable holding an int.

namespace HutongGames.PlayMaker
{
    public class FsmInt : NamedVariable
    {
        public int Value;

        public FsmInt()
        {
        }

        public FsmInt(string name) : base(name)
        {
        }

        public static implicit operator FsmInt(int value)
        {
            return new FsmInt { Value = value };
        }
    }
}

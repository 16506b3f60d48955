// Stand-in for PlayMaker: FsmString, an FSM variable holding a string.

namespace HutongGames.PlayMaker
{
    public class FsmString : NamedVariable
    {
        public string Value;

        public FsmString()
        {
        }

        public FsmString(string name) : base(name)
        {
        }

        public static implicit operator FsmString(string value)
        {
            return new FsmString { Value = value };
        }
    }
}

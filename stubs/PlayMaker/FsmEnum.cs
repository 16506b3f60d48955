// Stand-in for PlayMaker: FsmEnum, an FSM variable holding a value of an enum type.
using System;

namespace HutongGames.PlayMaker
{
    public class FsmEnum : NamedVariable
    {
        public Enum Value;

        public FsmEnum()
        {
        }

        public FsmEnum(string name, Type enumType, int intValue) : base(name)
        {
            Value = (Enum)Enum.ToObject(enumType, intValue);
        }

        public static implicit operator FsmEnum(Enum value)
        {
            return new FsmEnum { Value = value };
        }
    }
}

// Stand-in for PlayMaker: the FSM variables (NamedVariable<T> holds the name and the value of each kind).
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class NamedVariable<T>
    {
        public string Name;
        public T Value;
    }

    public class FsmFloat : NamedVariable<float>
    {
        public FsmFloat()
        {
        }

        public FsmFloat(string name)
        {
            Name = name;
        }

        public static implicit operator FsmFloat(float value)
        {
            return new FsmFloat { Value = value };
        }
    }

    public class FsmInt : NamedVariable<int>
    {
        public static implicit operator FsmInt(int value)
        {
            return new FsmInt { Value = value };
        }
    }

    public class FsmString : NamedVariable<string>
    {
        public FsmString()
        {
            Value = string.Empty;
        }

        public static implicit operator FsmString(string value)
        {
            return new FsmString { Value = value };
        }
    }

    public class FsmGameObject : NamedVariable<GameObject>
    {
        public static implicit operator FsmGameObject(GameObject value)
        {
            return new FsmGameObject { Value = value };
        }
    }

    public class FsmVector2 : NamedVariable<Vector2>
    {
        public static implicit operator FsmVector2(Vector2 value)
        {
            return new FsmVector2 { Value = value };
        }
    }

    /// <summary>
    /// Unlike PlayMaker's FsmVector3, this one has no implicit conversion from Vector3, so a plain
    /// Vector3 cannot be used where an FsmVector3 is expected.
    /// </summary>
    public class FsmVector3 : NamedVariable<Vector3>
    {
    }

    public class FsmEnum : NamedVariable<Enum>
    {
        public FsmEnum()
        {
        }

        public FsmEnum(string name, Type enumType, int intValue)
        {
            Name = name;
            Value = (Enum)Enum.ToObject(enumType, intValue);
        }

        public static implicit operator FsmEnum(Enum value)
        {
            return new FsmEnum { Value = value };
        }
    }
}

// Stand-in for PlayMaker: [UIHint], how the editor shows an action or field.
using System;

namespace HutongGames.PlayMaker
{
    public enum UIHint
    {
        Variable
    }

    public class UIHintAttribute : Attribute
    {
        public readonly UIHint Hint;

        public UIHintAttribute(UIHint hint)
        {
            Hint = hint;
        }
    }
}

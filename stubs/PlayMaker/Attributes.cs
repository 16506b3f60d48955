// Stand-in for PlayMaker: the editor attributes of actions and their fields (plain markers).
using System;

namespace HutongGames.PlayMaker
{
    public enum UIHint
    {
        Variable
    }

    public class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(string category)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text)
        {
        }
    }

    public class UIHintAttribute : Attribute
    {
        public UIHintAttribute(UIHint hint)
        {
        }
    }

    public class RequiredFieldAttribute : Attribute
    {
    }
}

// Stand-in for PlayMaker: [Tooltip], the editor help text of an action or field.
using System;

namespace HutongGames.PlayMaker
{
    public class TooltipAttribute : Attribute
    {
        public readonly string Text;

        public TooltipAttribute(string text)
        {
            Text = text;
        }
    }
}

// Stand-in for PlayMaker: [ActionCategory], the editor group of an action.
using System;

namespace HutongGames.PlayMaker
{
    public class ActionCategoryAttribute : Attribute
    {
        public readonly string Category;

        public ActionCategoryAttribute(string category)
        {
            Category = category;
        }
    }
}

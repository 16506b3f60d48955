using GartaLin.Classes.Goals;
using UnityEngine;
using UnityEngine.UI;

namespace GartaLin.Classes
{
    /// <summary>
    /// One entry of the goals panel: the goal's description, in doneColor once the goal is met.
    /// </summary>
    public class UIGoalEntity : UIEntity
    {
        public BaseGoal goal;
        public Color doneColor = Color.green;
        public Color normalColor = Color.white;

        public void UpdateState()
        {
            var text = GetComponentInChildren<Text>(true);
            text.text = goal.GetDescription();
            text.color = goal.IsComplete() ? doneColor : normalColor;
        }
    }
}

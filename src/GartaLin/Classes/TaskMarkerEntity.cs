using UnityEngine.UI;

namespace GartaLin.Classes
{
    /// <summary>
    /// Pooled marker over a task target showing the task's queue number.
    /// </summary>
    public class TaskMarkerEntity : Entity
    {
        public ITaskTarget target;
        public bool isNormal = true;
        public bool isError;
        public int index;
        public Text text;

        public void SetIndex(int index)
        {
            this.index = index;
            if (text != null)
            {
                text.text = index.ToString();
            }
        }
    }
}

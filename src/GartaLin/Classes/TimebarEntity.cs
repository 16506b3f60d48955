using UnityEngine;

namespace GartaLin.Classes
{
    /// <summary>
    /// Pooled progress bar over a target; the bar transform is stretched along x with progress.
    /// </summary>
    public class TimebarEntity : Entity
    {
        public ITaskTarget target;
        public Transform bar;
        public float progress;

        public void UpdateProgress(float progress)
        {
            this.progress = progress;
            if (bar != null)
            {
                bar.localScale = new Vector3(progress, 1f, 1f);
            }
        }
    }
}

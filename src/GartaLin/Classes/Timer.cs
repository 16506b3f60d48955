using UnityEngine;

namespace GartaLin.Classes
{
    /// <summary>
    /// A repeating wait on game time: Tick answers true once each time the period has passed.
    /// </summary>
    public class Timer
    {
        private float period;
        private float endTime;

        public Timer(float seconds)
        {
            Restart(seconds);
        }

        public bool Tick()
        {
            if (Time.time >= endTime)
            {
                endTime = Time.time + period;
                return true;
            }
            return false;
        }

        public void Restart(float seconds)
        {
            period = seconds;
            endTime = Time.time + seconds;
        }

        /// <summary>
        /// Lengthens only the current wait; later periods keep their length.
        /// </summary>
        public void Append(float seconds)
        {
            endTime += seconds;
        }
    }
}

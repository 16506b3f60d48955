using UnityEngine;

namespace GartaLin.Classes
{
    /// <summary>
    /// A building repaired and upgraded level by level; workers come and go at its first entry
    /// point.
    /// </summary>
    public class BaseBuilding : ResourceRepairable
    {
        public int maxLevel;

        public Vector3 GetEntryPoint()
        {
            return GetEntryPoint(0);
        }
    }
}

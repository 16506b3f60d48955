using UnityEngine;

namespace GartaLin.Classes.Path
{
    /// <summary>
    /// A point of the walk graph placed in the scene. Active objects in objectLinks block routes
    /// through the point until removed; objects in objectWeakLinks are told when a mover arrives.
    /// </summary>
    public class PathPoint : MonoBehaviour
    {
        public PathPoint[] links = new PathPoint[0];
        public GameObject[] objectLinks = new GameObject[0];
        public GameObject[] objectWeakLinks = new GameObject[0];
        public int sortingLayerId;
    }
}

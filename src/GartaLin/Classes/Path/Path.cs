using System.Collections.Generic;
using UnityEngine;

namespace GartaLin.Classes.Path
{
    /// <summary>
    /// A route answered by PathService: its points from start to end, the positions to walk and
    /// the objects blocking it, nearest first. An empty route is invalid.
    /// </summary>
    public class Path
    {
        public List<PathPoint> points = new List<PathPoint>();
        public Vector3[] walkPoints = new Vector3[0];
        public List<GameObject> blockers = new List<GameObject>();

        public bool IsValid()
        {
            return points.Count > 0;
        }

        public bool IsBlocked()
        {
            return blockers.Count > 0;
        }

        public GameObject GetBlockerObject()
        {
            return blockers.Count > 0 ? blockers[0] : null;
        }

        public List<GameObject> GetAllBlockerObjects()
        {
            return blockers;
        }

        public float GetLength()
        {
            float length = 0;
            for (int i = 1; i < walkPoints.Length; i++)
            {
                length += Vector2.Distance(walkPoints[i - 1], walkPoints[i]);
            }
            return length;
        }

        public PathPoint GetPoint(Vector3 position)
        {
            return points.Find(p => Vector2.Distance(p.transform.position, position) < 0.01f);
        }
    }
}

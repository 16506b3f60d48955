using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GartaLin.Classes;
using GartaLin.Classes.Path;
using UnityEngine;
using GartaLin.Classes.Goals;
using UniRx;
using uFrame.IOC;
using uFrame.Kernel;
using GartaLin.Components;
using GartaLin.Interfaces;

namespace GartaLin
{
    /// <summary>
    /// Asks for a route; from and to are GameObjects or Vector3 positions. Filled during Publish.
    /// </summary>
    public class PathRequestEvent
    {
        public object from;
        public object to;
        public Path result;
    }

    /// <summary>
    /// Asks for a route ending at the target's entry point of the slot; -1 takes the nearest one.
    /// </summary>
    public class PathAdvancedRequestEvent
    {
        public GameObject from;
        public GameObject to;
        public int slot;
        public Path result;
    }

    public class PathRequestValid
    {
        public GameObject from;
        public GameObject to;
        public bool result;
    }

    public class PathRequestValidAndUnblocked
    {
        public GameObject from;
        public GameObject to;
        public bool result;
    }

    /// <summary>
    /// Asks for the path points that name the target among their weak links.
    /// </summary>
    public class RequestAnnouncedPointsCmd
    {
        public GameObject target;
        public PathPoint[] result;
    }

    /// <summary>
    /// The target stops blocking the points it was placed on.
    /// </summary>
    public class PathRemoveObjectLinkCmd
    {
        public GameObject target;
    }

    public class EventPathLoaded
    {
    }

    public class EventPathChanged
    {
    }
}

namespace GartaLin.Services
{
    /// <summary>
    /// Command carrying a path to show as invalid.
    /// </summary>
    public class ShowErrorPathCmd
    {
        public GartaLin.Classes.Path.Path path;

    }

    /// <summary>
    /// Command to show an arrow at a target; timeout and scale default to 1.
    /// </summary>
    public class ShowArrowCmd
    {
        public IHintable target;
        public Vector3 position;
        public float timeout = 1;
        public float scale = 1;
    }

    /// <summary>
    /// The walk graph of the loaded scene: path points linked to their neighbours. Objects and
    /// positions join it at the point nearest their entry point. A route prefers points free of
    /// blockers; its start point never blocks, its end point only for inclusive checks.
    /// </summary>
    public class PathService : SystemServiceMonoBehavior
    {
        private List<PathPoint> points = new List<PathPoint>();

        public override void Setup()
        {
            base.Setup();

            this.OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Loaded).Subscribe(x =>
            {
                points = new List<PathPoint>(FindObjectsOfType<PathPoint>());
                StartCoroutine(PathLoaded());
            });

            this.OnEvent<PathRequestEvent>().Subscribe(x => { x.result = Request(x.from, x.to, -1, false); });
            this.OnEvent<PathAdvancedRequestEvent>().Subscribe(x => { x.result = Request(x.from, x.to, x.slot, false); });
            this.OnEvent<PathRequestValid>().Subscribe(x => { x.result = PathRequest(x.from, x.to).IsValid(); });
            this.OnEvent<PathRequestValidAndUnblocked>().Subscribe(x => { x.result = PathIsValidAndUnblocked(x.from, x.to); });

            this.OnEvent<RequestAnnouncedPointsCmd>().Subscribe(x =>
            {
                x.result = points.Where(p => Array.IndexOf(p.objectWeakLinks, x.target) >= 0).ToArray();
            });

            this.OnEvent<PathRemoveObjectLinkCmd>().Subscribe(x =>
            {
                foreach (PathPoint p in points)
                {
                    p.objectLinks = p.objectLinks.RemoveFromArray(x.target);
                }
                Publish(new EventPathChanged());
            });
        }

        /// <summary>
        /// The path is reported loaded one frame later, once every handler of the scene load (goal
        /// lists among them) has run.
        /// </summary>
        IEnumerator PathLoaded()
        {
            yield return null;
            Publish(new EventPathLoaded());
        }

        public Path PathRequest(GameObject from, GameObject to)
        {
            return Request(from, to, -1, false);
        }

        public bool PathIsValidAndUnblocked(GameObject from, GameObject to)
        {
            Path path = Request(from, to, -1, false);
            return path.IsValid() && !path.IsBlocked();
        }

        public bool PathIsValidAndUnblockedInclusive(GameObject from, GameObject to)
        {
            Path path = Request(from, to, -1, true);
            return path.IsValid() && !path.IsBlocked();
        }

        /// <summary>
        /// A random point, other than the one the dog stands at, reachable without blockers; null
        /// when there is none.
        /// </summary>
        public GameObject GetRandomDogPoint(Vector3 position)
        {
            PathPoint current = GetNearestPoint(position);
            List<PathPoint> reachable = points.Where(p =>
            {
                Path path = Request(position, p.gameObject, -1, true);
                return p != current && path.IsValid() && !path.IsBlocked();
            }).ToList();

            return reachable.Count > 0 ? reachable[UnityEngine.Random.Range(0, reachable.Count)].gameObject : null;
        }

        private Path Request(object from, object to, int slot, bool inclusive)
        {
            Path path = new Path();
            Vector3 toPosition = to is GameObject ? ((GameObject)to).transform.position : (Vector3)to;
            Vector3 start = from is GameObject ? GetEntry((GameObject)from, -1, toPosition) : (Vector3)from;
            Vector3 end = to is GameObject ? GetEntry((GameObject)to, slot, start) : toPosition;
            PathPoint first = GetNearestPoint(start);
            PathPoint last = GetNearestPoint(end);

            if (first == null)
            {
                return path;
            }

            path.points = FindRoute(first, last, p => (p == last && !inclusive) || GetBlockers(p).Count == 0)
                          ?? FindRoute(first, last, p => true)
                          ?? path.points;

            foreach (PathPoint p in path.points)
            {
                if (p != first && (p != last || inclusive))
                {
                    path.blockers.AddRange(GetBlockers(p).Except(path.blockers));
                }
            }

            List<Vector3> walk = path.points.Select(p => p.transform.position).ToList();
            if (to is GameObject && path.IsValid())
            {
                walk.Add(end);
            }
            path.walkPoints = walk.ToArray();

            return path;
        }

        /// <summary>
        /// Slot -1 takes the entry point nearest to the given position, or the object's own
        /// position when it has none.
        /// </summary>
        private Vector3 GetEntry(GameObject gameObject, int slot, Vector3 near)
        {
            if (slot >= 0)
            {
                return gameObject.GetEntryPoint(slot);
            }

            MapEntity mapEntity = gameObject.GetComponent<MapEntity>();
            Vector3 entry = gameObject.transform.position;
            for (int i = 0; mapEntity != null && i < mapEntity.enterPoints.Length; i++)
            {
                if (i == 0 || Vector2.Distance(mapEntity.GetEntryPoint(i), near) < Vector2.Distance(entry, near))
                {
                    entry = mapEntity.GetEntryPoint(i);
                }
            }
            return entry;
        }

        private PathPoint GetNearestPoint(Vector3 position)
        {
            return points.OrderBy(p => Vector2.Distance(p.transform.position, position)).FirstOrDefault();
        }

        private List<GameObject> GetBlockers(PathPoint point)
        {
            return point.objectLinks.Where(x => x != null && x.activeInHierarchy).ToList();
        }

        /// <summary>
        /// Shortest route over linked points (links count both ways) that enters only open points;
        /// null when the end cannot be reached.
        /// </summary>
        private List<PathPoint> FindRoute(PathPoint first, PathPoint last, Func<PathPoint, bool> isOpen)
        {
            Dictionary<PathPoint, float> distance = new Dictionary<PathPoint, float> { { first, 0f } };
            Dictionary<PathPoint, PathPoint> previous = new Dictionary<PathPoint, PathPoint>();
            List<PathPoint> open = new List<PathPoint> { first };

            while (open.Count > 0)
            {
                PathPoint point = open.OrderBy(p => distance[p]).First();
                open.Remove(point);

                if (point == last)
                {
                    List<PathPoint> route = new List<PathPoint> { last };
                    while (route[0] != first)
                    {
                        route.Insert(0, previous[route[0]]);
                    }
                    return route;
                }

                foreach (PathPoint next in points.Where(p => p.links.Contains(point) || point.links.Contains(p)))
                {
                    float d = distance[point] + Vector2.Distance(point.transform.position, next.transform.position);
                    if (isOpen(next) && (!distance.ContainsKey(next) || d < distance[next]))
                    {
                        distance[next] = d;
                        previous[next] = point;
                        if (!open.Contains(next))
                        {
                            open.Add(next);
                        }
                    }
                }
            }

            return null;
        }
    }
}

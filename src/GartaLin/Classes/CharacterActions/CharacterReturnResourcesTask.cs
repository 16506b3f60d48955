/*
 * Sends a carrying worker to the nearest drop-off and finishes once the bag is empty. The
 * candidates are the storage building, if it exists and is above level 0, and the worker's home;
 * they are ranked by path length. Update drops the bag once the mover has no target left.
 */
using System.Collections.Generic;
using System.Linq;
using GartaLin.Components;
using UnityEngine;

namespace GartaLin.Classes.CharacterActions
{
    public class CharacterReturnResourcesTask : BrainTask
    {
        public override bool Update()
        {
            // If nothing was carried at Start, no move was issued, so this drops at once and the
            // task can end on the first tick.
            if (!character.mover.IsHaveTarget())
            {
                (character as WorkerEntity).DropBag();
            }

            return !(character as WorkerEntity).IsCarryingAnything();
        }

        public override void Start()
        {
            base.Start();
            if ((character as WorkerEntity).IsCarryingAnything())
            {
                character.mover.MoveTo(GetReturnTarget());
            }
        }

        public GameObject GetReturnTarget()
        {
            // The home is always a candidate. An unreachable target scores int.MaxValue, so a
            // reachable one wins. With storage at 12 and home at 8, home is chosen. If both are
            // unreachable, the stable sort keeps list order and storage comes first.
            var targets = new List<GameObject>();
            var sBuilding = GameObject.FindObjectOfType<StorageBuilding>();
            if (sBuilding != null && sBuilding.level > 0)
            {
                targets.Add(sBuilding.gameObject);
            }

            targets.Add((character as WorkerEntity).home.gameObject);


            return targets.OrderBy(x =>
            {
                PathRequestEvent evnt = new PathRequestEvent(){from = character.gameObject, to = x};
                this.character.Publish(evnt);
                if (evnt.result != null && evnt.result.IsValid() && !evnt.result.IsBlocked())
                {
                    return evnt.result.GetLength();
                }else
                {
                    return int.MaxValue;
                }
            }).First();
        }

        public override void Stop()
        {
            base.Stop();
        }
    }
}

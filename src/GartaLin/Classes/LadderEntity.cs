/*
 * Carries path movers between the two path points attached to a ladder by playing climb
 * animations. After the path loads, the ladder requests its announced points. When a mover reaches
 * one of them and its next point is the other, the mover is paused, that point is skipped, and a
 * climb coroutine runs. The coroutine picks the animator layer, places the mover at the bottom or
 * top anchor and plays an up or down clip. It waits for the clip to finish, then puts the mover at
 * the other anchor and unpauses it. Workers use an overload that also handles bag-carrying clips,
 * the shadow and an on-ladder flag.
 */
using UnityEngine;
using System.Collections;
using GartaLin.Services;
using GartaLin.Classes.Path;
using uFrame.Kernel;

namespace GartaLin.Classes
{
    public class LadderEntity : ResourceRepairable
    {
        /// <summary>
        /// Filled in OnPathLoaded; GetOppositePoint indexes elements 0 and 1, so it needs at least
        /// two points.
        /// </summary>
        PathPoint[] attachedPoints;
        /// <summary>
        /// Bottom anchor: climbs upward start here, and climbs downward end here.
        /// </summary>
        public GameObject downGameObject;
        public GameObject upGameObject;

        public override void OnPathLoaded()
        {
            base.OnPathLoaded();
            // The command's result is read immediately after Publish, so it has to be filled
            // synchronously by whoever handles it.
            var request = new RequestAnnouncedPointsCmd() { target = gameObject };
            Publish(request);
            attachedPoints = request.result;
        }

        public PathPoint GetOppositePoint(PathPoint point)
        {
            return attachedPoints[0] == point ? attachedPoints[1] : attachedPoints[0];
        }

        public void OnPathCompleted(Hashtable data)
        {
            var mover = data["mover"] as Mover;
            var point = data["point"] as PathPoint;
            // Only a move whose next step crosses to the other end counts as a climb; movers
            // passing through for other reasons are left alone.
            if (mover.NextPointIs(GetOppositePoint(point)))
            {
                var worker = mover.GetComponent<WorkerEntity>();
                mover.TogglePause(true);
                // The opposite point is skipped because the coroutine itself moves the mover
                // there.
                mover.SkipPoint();
                // The WorkerEntity overload is chosen for workers, so it can handle bag clips and
                // shadows as well.
                if (worker != null)
                {
                    StartCoroutine(_MoveOnLadder(worker, GetOppositePoint(point)));
                }
                else
                {
                    StartCoroutine(_MoveOnLadder(mover, GetOppositePoint(point)));
                }
            }
        }

        IEnumerator _MoveOnLadder(Mover mover, PathPoint point)
        {
            var currentLayer = 0;
            var weight = float.MinValue;
            // Picks the layer with the largest weight; because the comparison is <=, a tie goes to
            // the later layer.
            for (var i = 0; i < mover.animator.layerCount; i++)
            {
                if (weight <= mover.animator.GetLayerWeight(i))
                {
                    weight = mover.animator.GetLayerWeight(i);
                    currentLayer = i;
                }
            }
            // Only LadderUp and LadderDown are checked here; without them the fallback below
            // teleports the mover after half a second.
            if (mover.animator.HasState(currentLayer, Animator.StringToHash("LadderUp")) && mover.animator.HasState(currentLayer, Animator.StringToHash("LadderDown")))
            {
                var direction = point.transform.position - mover.GetPosition();
                direction.Normalize();
                // A positive dot with world up means the target is above the mover, so it is
                // climbing up.
                var dot = Vector3.Dot(direction, Vector3.up);
                mover.transform.position = dot > 0 ? downGameObject.transform.position : upGameObject.transform.position;
                // Negative x scale selects the plain clips; any other scale uses the Flip
                // variants.
                if (transform.localScale.x < 0)
                {
                    if (dot > 0)
                    {
                        mover.animator.CrossFade("LadderUp", 0, currentLayer);
                    }
                    else
                    {
                        mover.animator.CrossFade("LadderDown", 0, currentLayer);
                    }
                }
                else
                {
                    if (dot > 0)
                    {
                        mover.animator.CrossFade("LadderUpFlip", 0, currentLayer);
                    }
                    else
                    {
                        mover.animator.CrossFade("LadderDownFlip", 0, currentLayer);
                    }
                }
                // Waits until the crossfade has actually entered a state tagged "ladder";
                // otherwise normalizedTime below could belong to the previous state.
                while (!mover.animator.GetCurrentAnimatorStateInfo(currentLayer).IsTag("ladder"))
                {
                    yield return new WaitForEndOfFrame();
                }
                var needStop = true;
                while (needStop)
                {
                    if (mover.animator.GetCurrentAnimatorStateInfo(currentLayer).normalizedTime >= 1f)
                    {
                        needStop = false;
                        // On clip end the mover jumps to the far anchor. Its sprite is hidden for
                        // one frame so the jump and the switch to Idle are not seen.
                        mover.transform.position = dot > 0 ? upGameObject.transform.position : downGameObject.transform.position;
                        mover.GetComponent<SpriteRenderer>().enabled = false;
                        yield return new WaitForEndOfFrame();
                        mover.TogglePause(false);
                        mover.animator.CrossFade("Idle", 0f, currentLayer);
                        mover.GetComponent<SpriteRenderer>().enabled = true;
                    }
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                yield return new WaitForSeconds(0.5f);
                mover.transform.position = point.transform.position;
                mover.TogglePause(false);
            }
        }

        IEnumerator _MoveOnLadder(WorkerEntity worker, PathPoint point)
        {
            // Lets other code know that this worker is climbing, for the whole coroutine,
            // including the fallback path.
            worker.isOnLadder = true;
            if (worker.miscShadow != null)
            {
                worker.miscShadow.enabled = false;
            }
            var currentLayer = 0;
            var weight = float.MinValue;
            for (var i = 0; i < worker.mover.animator.layerCount; i++)
            {
                if (weight <= worker.mover.animator.GetLayerWeight(i))
                {
                    weight = worker.mover.animator.GetLayerWeight(i);
                    currentLayer = i;
                }
            }
            if (worker.mover.animator.HasState(currentLayer, Animator.StringToHash("LadderUp")) && worker.mover.animator.HasState(currentLayer, Animator.StringToHash("LadderDown")))
            {
                // The have_bag animator float above 0.01 selects the Bag versions of each clip.
                var haveBag = worker.mover.animator.GetFloat("have_bag") > 0.01;
                var direction = point.transform.position - worker.GetPosition();
                direction.Normalize();
                var dot = Vector3.Dot(direction, Vector3.up);
                worker.transform.position = dot > 0 ? downGameObject.transform.position : upGameObject.transform.position;
                if (transform.localScale.x < 0)
                {
                    if (dot > 0)
                    {
                        if (haveBag)
                        {
                            worker.mover.animator.CrossFade("LadderBagUp", 0, currentLayer);
                        }
                        else
                        {
                            worker.mover.animator.CrossFade("LadderUp", 0, currentLayer);
                        }
                    }
                    else
                    {
                        if (haveBag)
                        {
                            worker.mover.animator.CrossFade("LadderBagDown", 0, currentLayer);
                        }
                        else
                        {
                            worker.mover.animator.CrossFade("LadderDown", 0, currentLayer);
                        }
                    }
                }
                else
                {
                    if (dot > 0)
                    {
                        if (haveBag)
                        {
                            worker.mover.animator.CrossFade("LadderBagUpFlip", 0, currentLayer);
                        }
                        else
                        {
                            worker.mover.animator.CrossFade("LadderUpFlip", 0, currentLayer);
                        }
                    }
                    else
                    {
                        if (haveBag)
                        {
                            worker.mover.animator.CrossFade("LadderBagDownFlip", 0, currentLayer);
                        }
                        else
                        {
                            worker.mover.animator.CrossFade("LadderDownFlip", 0, currentLayer);
                        }
                    }
                }
                while (!worker.mover.animator.GetCurrentAnimatorStateInfo(currentLayer).IsTag("ladder"))
                {
                    yield return new WaitForEndOfFrame();
                }
                var needStop = true;
                while (needStop)
                {
                    if (worker.mover.animator.GetCurrentAnimatorStateInfo(currentLayer).normalizedTime >= 1f)
                    {
                        needStop = false;
                        worker.transform.position = dot > 0 ? upGameObject.transform.position : downGameObject.transform.position;
                        worker.GetComponent<SpriteRenderer>().enabled = false;
                        yield return new WaitForEndOfFrame();
                        worker.mover.TogglePause(false);
                        worker.mover.animator.CrossFade("Idle", 0f, currentLayer);
                        worker.GetComponent<SpriteRenderer>().enabled = true;
                    }
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                yield return new WaitForSeconds(0.5f);
                worker.transform.position = point.transform.position;
                worker.mover.TogglePause(false);
            }
            // The shadow and the flag are restored after either branch completes.
            if (worker.miscShadow != null)
            {
                worker.miscShadow.enabled = true;
            }
            worker.isOnLadder = false;
        }
    }
}

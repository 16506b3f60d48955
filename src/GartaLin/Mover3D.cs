/*
 * Moves a 3D model along a queue of targets as Mover does, but turns the transform around the up
 * axis instead of feeding an animator. Path requests are published as events and their walk points
 * enqueued as 3D targets. OnUpdate steps toward the head and rotates to face it on top of the
 * rotation captured in Awake. Once the target is reached, it completes and is dequeued. With no
 * animator, speed sync or order lock, only pause and an empty queue stop movement and the looping
 * sound.
 */
using System.Collections;
using System.Collections.Generic;
using GartaLin.Classes;
using GartaLin.Classes.Path;
using GartaLin.Interfaces;
using UnityEngine;

namespace GartaLin
{
    public class Mover3D : BaseComponent
    {
        protected Queue<MoverTarget3D> targetQueue = new Queue<MoverTarget3D>();

        public float speed = 2;
        
        protected bool isLerpOrientation = true;
        protected float lerpSpeed = 5f;
        protected AudioSource soundClip;
        protected bool isPaused;

        /// <summary>
        /// Blended 2D facing, starting at (1,1,0).
        /// </summary>
        private Vector3 previousOrientation = Vector2.one;
        /// <summary>
        /// Rotation captured in Awake; every facing is applied on top of it, so the model's
        /// starting tilt is kept.
        /// </summary>
        private Quaternion originalRotation;
        private Vector3 localUp;

        public override void Awake()
        {
            base.Awake();
            soundClip = GetComponent<AudioSource>();
            
            originalRotation = transform.rotation;
            localUp = transform.up;
        }

        /// <summary>
        /// Path targets call this on arrival; here it does nothing.
        /// </summary>
        public void CompletePathPoint(PathPoint p)
        {
            
        }

        public bool CanMove() 
        {
           // Always true, so only the queue and the pause flag gate movement.
           return true;
        }

        public override void OnUpdate()
        {
            if (IsHaveTarget() && !isPaused && CanMove())
            {
                if (soundClip != null && !soundClip.isPlaying) soundClip.Play();

                MoverTarget3D target = targetQueue.Peek();

                SetOrientation(transform.position, target.GetPosition());
                Move(target);

                // Complete runs before Dequeue, so the finished target is still the head during
                // its own completion.
                if (target.IsComplete(transform.position))
                {
                    target.Complete(this);
                    targetQueue.Dequeue();
                }
            }
            else
            {
                if (soundClip != null && soundClip.isPlaying) soundClip.Stop();
            }
        }

        public virtual void SetOrientation(Vector3 from, Vector3 to)
        {
            var direction = (Vector2)(to - from);
            direction.Normalize();

            // Blends a deltaTime*lerpSpeed share, e.g. 0.016*5 = 0.08 per frame. Turns with a dot
            // below 0.3 snap instead.
            var orient = Vector2.Lerp(previousOrientation, direction, Time.deltaTime * lerpSpeed);

            if (Vector2.Dot(previousOrientation, direction) < 0.3f || !isLerpOrientation)
            {
                orient = direction;
            }

            // The xy facing becomes a yaw angle: (1,0) gives 0°, while (0,1) gives atan2 90°,
            // negated to -90° around Vector3.up.
            var angle = -Mathf.Atan2(orient.y, orient.x);

            transform.rotation = originalRotation * Quaternion.AngleAxis(Mathf.Rad2Deg * angle, Vector3.up);
            previousOrientation = orient;
        }

        public virtual void Move(MoverTarget3D target)
        {
            // Both ends are cast to Vector2, so z becomes 0 on every step.
            transform.position = Vector3.MoveTowards((Vector2)transform.position, (Vector2)target.GetPosition(), speed * Time.deltaTime);
        }

        public virtual void Push(MoverTarget3D target)
        {
            targetQueue.Enqueue(target);
        }

        public virtual void Push(MoverTarget3D[] targets)
        {
            for (var i = 0; i < targets.Length; i++)
            {
                Push(targets[i]);
            }
        }

        public virtual void Clear()
        {
            targetQueue.Clear();
        }

        public virtual bool IsHaveTarget()
        {
            return targetQueue.Count > 0;
        }

        /// <summary>
        /// True whenever targets are queued and not paused, since CanMove here never blocks.
        /// </summary>
        public virtual bool IsMoving()
        {
            return !IsPaused() && IsHaveTarget();
        }

        public virtual void LookAt(Vector3 target)
        {
            var orient = (Vector2)(target - transform.position);
            orient.Normalize();
        }

        public virtual void MoveTo(GameObject gameObject, int slotIdx = 0, bool excluding = true)
        {
            var request = new PathAdvancedRequestEvent
                                     {
                                         from = this.gameObject,
                                         to = gameObject,
                                         slot = slotIdx
                                     };

            Publish(request);

            // result is read right after Publish, so the handler must fill it during the call.
            // Points are appended to any queued targets; a null or invalid result adds nothing.
            if (request.result != null && request.result.IsValid())
            {
                for (var i = 0; i < request.result.walkPoints.Length; i++)
                {
                    Push(new MoverTargetPathPosition3D(request.result.walkPoints[i], request.result));
                }

                // When excluding is false, a final plain target at the object's own position
                // follows the path.
                if (!excluding)
                {
                    Push(new MoverTargetPosition3D(gameObject.transform.position));
                }
            }
        }

        public virtual void MoveTo(Vector3 targetVec3, bool excluding = true)
        {
            // Unlike Mover, speed is not refreshed here and keeps its serialized value.
            var request = new PathRequestEvent
                                     {
                                         from = transform.position,
                                         to = targetVec3
                                     };

            Publish(request);

            if (request.result.IsValid())
            {
                for (var i = 0; i < request.result.walkPoints.Length; i++)
                {
                    Push(new MoverTargetPosition3D(request.result.walkPoints[i]));
                }

                if (!excluding)
                {
                    Push(new MoverTargetPosition3D(targetVec3));
                }
            }
        }

        public virtual MoverTarget3D GetNextPoint()
        {
            // Index 0 is the current target, so index 1 is the next one; null when fewer than two
            // are queued.
            var array = targetQueue.ToArray();
            if (array.Length > 1) return array[1];

            return null;
        }

        public virtual bool NextPointIs(PathPoint p)
        {
            var array = targetQueue.ToArray();
            // Matches by 2D distance under 0.01 units, not by reference.
            if (array.Length > 1 && Vector2.Distance(array[1].GetPosition(), p.transform.position) < 0.01f) return true;

            return false;
        }

        public virtual void TogglePause(bool flag)
        {
            isPaused = flag;
        }

        public virtual void SkipPoint()
        {
            // Drops the head without calling its Complete; Queue.Dequeue throws on an empty queue.
            targetQueue.Dequeue();
        }

        public virtual bool IsPaused()
        {
            return isPaused;
        }
    }
}

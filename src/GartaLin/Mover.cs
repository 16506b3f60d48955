/*
 * Drives a 2D character along a queue of targets, one frame at a time. MoveTo publishes a path
 * request event, reads the result filled in during Publish, and enqueues one target per walk
 * point. OnUpdate then peeks the head target, turns the animator's orientation toward it and steps
 * toward it. Once the target reports it is reached, OnUpdate runs its completion and dequeues it.
 * Pause, the worker order lock and an empty queue each stop movement, the looping sound and the
 * animator's speed parameter together.
 */
using System.Collections;
using System.Collections.Generic;
using GartaLin.Classes;
using GartaLin.Classes.Path;
using GartaLin.Interfaces;
using UnityEngine;

namespace GartaLin
{
    public class Mover : BaseComponent
    {
        public Animator animator;
        public float speed = 2;

        /// <summary>
        /// The head is the target being walked to; GetNextPoint and NextPointIs look at the one
        /// after it.
        /// </summary>
        protected Queue<MoverTarget> targetQueue = new Queue<MoverTarget>();
        protected IMoveableCharacter character;
        /// <summary>
        /// When false, SetOrientation snaps to each new direction instead of blending toward it.
        /// </summary>
        protected bool isLerpOrientation = true;
        protected float lerpSpeed = 10f;
        protected AudioSource soundClip;
        protected bool isPaused;

        /// <summary>
        /// Общий флаг, блокирует свободное передвижение, равное для рабочих, занятых в приказе
        /// </summary>
        public bool lockFreeMoveWhileOrdered = false; 
        /// <summary>
        /// Last applied facing. It starts as (1,1,0), not a unit vector, and is blended toward each
        /// new direction.
        /// </summary>
        private Vector3 previousOrientation = Vector2.one;

        public override void Awake()
        {
            base.Awake();
            animator = GetComponentInChildren<Animator>();
            character = GetComponentInChildren<IMoveableCharacter>();
            soundClip = GetComponent<AudioSource>();
        }

        /// <summary>
        /// Called by path targets on arrival to put the character on that point's sorting layer.
        /// </summary>
        public void CompletePathPoint(PathPoint p)
        {
            character.SetMapLayer(p.sortingLayerId);
        }

        public bool CanMove() 
        {
            // && binds tighter than ?:, so only a WorkerEntity with lockFreeMoveWhileOrdered set
            // is asked. In every other case movement is allowed.
            return lockFreeMoveWhileOrdered && character is WorkerEntity ? (character as WorkerEntity).CanMove() : true;
        }

        public override void OnUpdate()
        {
            if (IsHaveTarget() && !isPaused && CanMove())
            {
                if (soundClip != null && !soundClip.isPlaying) soundClip.Play();

                MoverTarget target = targetQueue.Peek();

                SetOrientation(transform.position, target.GetPosition());
                Move(target);

                // Complete runs before Dequeue, so during Complete the finished target is still
                // the head and NextPointIs still checks the point after it.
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
            
            // Runs every frame, moving or not, so the animator's speed drops to 0 the frame
            // movement stops.
            SetSpeed();
            UpdateAnimatorSpeed();
        }

        public virtual void SetSpeed()
        {
            if (animator == null) return;

            if (IsHaveTarget() && !isPaused && CanMove())
            {
                animator.SetFloat("speed", speed);
            }
            else
            {
                animator.SetFloat("speed", 0);
            }
        }

        public virtual void SetOrientation(Vector3 from, Vector3 to)
        {
            // Only x and y count; a zero-length difference stays zero after Normalize.
            Vector2 direction = (Vector2)(to - from);
            direction.Normalize();
            
            Vector3 orient = Vector2.Lerp(previousOrientation, direction, Time.deltaTime * lerpSpeed);
            // The blend moves a deltaTime*lerpSpeed share, e.g. 0.016*10 = 0.16 per frame. A sharp
            // turn snaps instead: facing (1,0) then heading (0,1) gives dot 0 < 0.3.
            if (Vector2.Dot(previousOrientation, direction) < 0.3f || !isLerpOrientation)
            {
                orient = direction;
            }            
            
            animator.SetFloat("v_orientation", orient.y);
            animator.SetFloat("h_orientation", orient.x);
            previousOrientation = orient;
        }

        public virtual void Move(MoverTarget target)
        {
            // Both ends are cast to Vector2, so z becomes 0 on every step; speed is in units per
            // second.
            transform.position = Vector3.MoveTowards((Vector2)transform.position, (Vector2)target.GetPosition(), speed * Time.deltaTime);
        }

        public virtual void Push(MoverTarget target)
        {
            targetQueue.Enqueue(target);
        }

        public virtual void Push(MoverTarget[] targets)
        {
            for (int i = 0; i < targets.Length; i++)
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
        /// Unlike OnUpdate this ignores CanMove, so a locked worker with queued targets still
        /// counts as moving.
        /// </summary>
        public virtual bool IsMoving()
        {
            return !IsPaused() && IsHaveTarget();
        }

        public virtual void LookAt(Vector3 target)
        {
            Vector2 orient = (Vector2)(target - transform.position);
            orient.Normalize();
            
            animator.SetFloat("v_orientation", orient.y);
            animator.SetFloat("h_orientation", orient.x);
        }

        public void UpdateSpeed()
        {
            speed = character.GetCurrentSpeed();
        }

        /// <summary>
        /// Called every frame from OnUpdate, so animator playback speed tracks the character
        /// continuously.
        /// </summary>
        public void UpdateAnimatorSpeed()
        {
            if (animator != null) animator.speed = character.GetAnimatorSpeed();
        }


        public virtual void MoveTo(GameObject gameObject, int slotIdx = 0, bool excluding = true)
        {
            // Speed is refreshed from the character on each new path request.
            speed = character.GetCurrentSpeed();

            PathAdvancedRequestEvent request = new PathAdvancedRequestEvent();
            request.from = this.gameObject;
            request.to = gameObject;
            request.slot = slotIdx;

            // result is read right after Publish, so the handler must fill it during the call. New
            // points go behind any targets already queued; call Clear first to replace a route. A
            // null or invalid result adds nothing.
            Publish(request);

            if (request.result != null && request.result.IsValid())
            {
                for (int i = 0; i < request.result.walkPoints.Length; i++)
                {
                    // Path targets keep the path so that on arrival they can find its PathPoint
                    // and notify linked objects.
                    Push(new MoverTargetPathPosition(request.result.walkPoints[i], request.result));
                }

                // By default the walk ends at the path's last point. When excluding is false, a
                // final plain target at the object's own position is added.
                if (!excluding)
                {
                    Push(new MoverTargetPosition(gameObject.transform.position));
                }
            }
        }

        public virtual void MoveTo(Vector3 targetVec3, bool excluding = true)
        {
            speed = character.GetCurrentSpeed();

            PathRequestEvent request = new PathRequestEvent();
            request.from = this.transform.position;
            request.to = targetVec3;

            Publish(request);

            if (request.result.IsValid())
            {
                for (int i = 0; i < request.result.walkPoints.Length; i++)
                {
                    Push(new MoverTargetPosition(request.result.walkPoints[i]));
                }

                if (!excluding)
                {
                    Push(new MoverTargetPosition(targetVec3));
                }
            }
        }

        public virtual MoverTarget GetNextPoint()
        {
            // Index 0 is the current target, so index 1 is the next one; null when fewer than two
            // are queued.
            MoverTarget[] array = targetQueue.ToArray();
            if (array.Length > 1) return array[1];

            return null;
        }

        public virtual bool NextPointIs(PathPoint p)
        {
            MoverTarget[] array = targetQueue.ToArray();
            // Matches by 2D distance under 0.01 units, not by reference.
            if (array.Length > 1 && Vector2.Distance(array[1].GetPosition(), p.transform.position) < 0.01f) return true;

            return false;
        }


        public virtual void TogglePause(bool flag)
        {
            isPaused = flag;
        }

        /// <summary>
        /// Drops the head target without calling its Complete; Queue.Dequeue throws on an empty
        /// queue.
        /// </summary>
        public virtual void SkipPoint()
        {
            targetQueue.Dequeue();
        }

        public virtual bool IsPaused()
        {
            return isPaused;
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }
    }
}

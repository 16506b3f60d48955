/*
 * Walks the character to its targets once a trigger resource's task completes, or at once when no
 * trigger is set. If the first target is a producing building, the character walks in, disappears
 * and levels the building up; otherwise each usable target adds its own tasks through ITaskTarget.
 * When the path to the first target is blocked, the character first walks to WaitPoint and waits
 * until it stops. With a trigger set it also counts a MAN_FREE achievement, and on level win it
 * dances unless a Cutscene is present.
 */
namespace GartaLin.Classes
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using GartaLin;
    using GartaLin.Classes;
    using GartaLin.Classes.CharacterActions;
    using GartaLin.Components;
    using UniRx;
    using UnityEngine;

    public class CharacterEgyptian : CharacterEntity
    {
        public ResourceMapEntity triggerTarget;
        public List<GameObject> targets = new List<GameObject>();
        public GameObject WaitPoint;

        public override void Awake()
        {
            base.Awake();
            if (triggerTarget != null)
            {
                this.OnEvent<EventTaskCompleted>().Where<EventTaskCompleted>(x => (x.target.GetGameObject() == triggerTarget.GetGameObject()))
                    .Subscribe(x =>
                    {
                        StartAction();
                        // Pushed after the tasks StartAction adds, so the MAN_FREE count comes at
                        // the end of that chain.
                        this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity character) {
                            this.Publish(new GartaLin.Services.AchievementCounterEvent { count = 1, ev = "MAN_FREE" });
                        }));
                    });
                this.OnEvent<GartaLin.Services.LevelGameWin>().Subscribe(x =>
                {
                    try
                    {
                        // The coroutine is started only for an active object, since Unity cannot
                        // start a coroutine on an inactive game object.
                        if (gameObject.activeSelf)
                        {
                            StartCoroutine(OnLevelWin());
                        }
                    }
                    catch(MissingReferenceException)
                    {
                    }
                });
            }else
            {
                StartAction();
            }
            
        }

        public virtual void StartAction()
        {
            // With no targets nothing is queued and the character stays where it is.
            if (targets.Count == 0)
            {
                return;
            }
            // Only targets[0] is checked; a building there takes the whole branch below and the
            // rest of the list is ignored.
            ProducingBuilding producingBuilding = targets[0].GetComponent<ProducingBuilding>();
            if (producingBuilding != null)
            {
                PathRequestEvent ev = new PathRequestEvent();
                ev.@from = base.gameObject;
                ev.to = targets[0];
                this.Publish<PathRequestEvent>(ev);
                // The result is read right after Publish, and a null result counts as not blocked;
                // when blocked, the mover walks to WaitPoint directly and the queued condition
                // holds the chain until the mover stops.
                if ((ev.result != null) && ev.result.IsBlocked() && (WaitPoint != null))
                {
                    this.mover.MoveTo(WaitPoint, 0, false);
                    this.brain.PushTask(new CharacterTaskWaitCondition(delegate (CharacterEntity x) {
                        return !x.mover.IsMoving();
                    }));
                }
                this.brain.PushTask(new CharacterTaskWaitForPath(targets[0]));
                this.brain.PushTask(new CharacterTaskMoveTo(targets[0], 0, true));
                this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                    base.gameObject.SetActive(false);
                }));
                this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                    targets[0].GetComponent<ProducingBuilding>().LevelUp();
                }));

            }
            else
            {
                bool isFirstTarget = true;
                foreach (GameObject target in this.targets)
                {
                    if ((target != null) && target.activeSelf)
                    {
                        // isFirstTarget stays true past inactive or null entries, so the check
                        // applies to the first usable target.
                        if (isFirstTarget)
                        {
                            {
                                PathRequestEvent ev = new PathRequestEvent();
                                ev.@from = base.gameObject;
                                ev.to = target;
                                this.Publish<PathRequestEvent>(ev);
                                if ((ev.result != null) && ev.result.IsBlocked() && (WaitPoint != null))
                                {
                                    this.mover.MoveTo(WaitPoint, 0, false);
                                    this.brain.PushTask(new CharacterTaskWaitCondition(delegate (CharacterEntity x) {
                                        return !x.mover.IsMoving();
                                    }));
                                }
                                isFirstTarget = false;
                            }
                        }
                        // Each usable target gets a wait-for-path followed by whatever pre-task
                        // and task its ITaskTarget adds, so targets are handled in list order.
                        this.brain.PushTask(new CharacterTaskWaitForPath(target));
                        ITaskTarget taskTarget = target.GetComponent<ITaskTarget>();
                        taskTarget.SetupPreTask(this.brain);
                        taskTarget.SetupTask(this.brain);
                    }
                }
            }
        }

        public IEnumerator OnLevelWin()
        {
            // Waits one frame before looking for a Cutscene.
            yield return null;
            if (UnityEngine.Object.FindObjectOfType<Cutscene>() == null)
            {
                // Drops the queued tasks and the mover's targets, so the dance task is the only
                // work left.
                this.brain.Reset();
                this.mover.Clear();
                this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity character) {
                    Animator animator = character.GetComponent<Animator>();
                    animator.SetBool("action", false);
                    animator.SetBool("dancing", true);
                }));
            }
        }
    }
}

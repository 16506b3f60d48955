/*
 * A two-state map entity that flips between EMPTY and FULL each time its task finishes, swapping
 * what it requires and produces. Child transforms are the visuals for each state. An interact
 * button from InteractButtonService mirrors the state and is available only when the required
 * resources are held and the main building has a valid, unblocked path here. Path and resource
 * change events re-run SetState so availability stays current. Task status hides the button while
 * a task is pending and shows it again after it finishes or is cancelled.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GartaLin.Components;
using GartaLin.Services;
using UniRx;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace GartaLin.Classes
{
    public class CatcherEntity : ResourceMapEntity
    {
        public enum eState
        {
            EMPTY,
            FULL
        }

        public eState currentState;

        public Sprite[] uiStates;

        private UIInteractButton interactButton;

        public override void Awake()
        {
            base.Awake();
            // Stays active after a task finishes, so it can be filled and emptied repeatedly.
            deactivateOnFinished = false;

            this.OnEvent<EventPathChanged>()
                .Subscribe(x =>
                {
                    // Re-evaluates button availability whenever paths change.
                    SetState((int)currentState);
                });

            this.OnEvent<EventResourcesChanged>()
                .Subscribe(x =>
                {
                    SetState((int)currentState);
                });
        }

        private Transform[] stateTransforms;

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            this.interactButton = uFrame.Kernel.uFrameKernel.Container.Resolve<InteractButtonService>().GetButtonInstance(this);
            // The button receives the per-state sprites so its look can follow SetState.
            this.interactButton.states = uiStates;
            InitializeStates();
            SetState((int) currentState);
        }

        public virtual void InitializeStates()
        {
            var states = new List<Transform>();
            for (int i = 0; i < transform.childCount; i++)
            {
                var t = transform.GetChild(i);
                states.Add(t);
                states[i].gameObject.SetActive(false);
            }
            stateTransforms = states.ToArray();
        }

        /// <summary>
        /// idx comes from eState (EMPTY 0, FULL 1), so the children must be in that order.
        /// </summary>
        public virtual void SetState(int idx)
        {
            for (int i = 0; i < stateTransforms.Length; i++)
            {
                stateTransforms[i].gameObject.SetActive(i == idx);
            }
            this.interactButton.SetState(idx, this.IsButtonAvailable());
        }

        public bool CheckPathForTarget()
        {
            // The main building needs no path to itself.
            var mainBuilding = GameObject.FindObjectOfType<MainBuilding>().gameObject;
            if (mainBuilding == this.gameObject) return true;

            var evnt = new PathRequestValidAndUnblocked(){from = mainBuilding, to = this.gameObject};
            this.Publish(evnt);
            // result is read straight after Publish, so the answer depends on handlers filling it
            // during that call.
            return evnt.result;
        }

        public bool IsButtonAvailable()
        {
            return uFrame.Kernel.uFrameKernel.Container.Resolve<ResourceManager>().HasResources(GetRequire()) && CheckPathForTarget();
        }
        public override Resource[] GetRequire()
        {
            // When EMPTY it requires the base requirements; when FULL it requires the base
            // produce. If the base requires 5 food and produces 3 gold, an empty catcher needs 5
            // food, and a full one needs 3 gold and gives 5 food back.
            if (currentState == eState.EMPTY)
                return base.GetRequire();
            else
                return base.GetProduce();
        }

        public override Resource[] GetProduce()
        {
            if(currentState == eState.FULL)
                return base.GetRequire();
            else
                return base.GetProduce();
        }

        public override void OnTaskFinished()
        {
            base.OnTaskFinished();
            // Going from EMPTY to FULL, the fsm event is sent before the state changes; going from
            // FULL to EMPTY, it is sent after.
            if (currentState == eState.EMPTY)
            {
                if (fsm != null)
                {
                    fsm.SendEvent("ON_STATE_ENABLED");
                }
                currentState = eState.FULL;
            }
            else
            {
                currentState = eState.EMPTY;
                if (fsm != null)
                {
                    fsm.SendEvent("ON_STATE_DISABLED");
                }
            }

            SetState((int) currentState);
        }

        public virtual void OnInteractButtonClick()
        {
            this.OnInputDown();
        }

        public override void OnTaskStatus(Task.eTaskStatus taskStatus)
        {
            base.OnTaskStatus(taskStatus);
            // RUNNING is not handled here, so the button keeps its current visibility.
            if (taskStatus == Task.eTaskStatus.NONE || taskStatus == Task.eTaskStatus.PENDING)
            {
                this.interactButton.gameObject.SetActive(false);
            }
            else if (taskStatus == Task.eTaskStatus.FINISHED || taskStatus == Task.eTaskStatus.CANCELLED)
            {
                this.interactButton.gameObject.SetActive(true);
            }
        }
    }

}

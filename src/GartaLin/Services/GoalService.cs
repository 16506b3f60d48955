/*
 * Runs the level's goals: it builds them from the level config when a game scene loads, feeds them
 * game events, retires completed ones and publishes LevelGameWin when none are left. Goal objects
 * are created by reflection from each section's type key and receive that section's accessor. A
 * completed goal may activate others by id from its activate list; CreateGoalById only looks those
 * up in currentGoals, where hidden goals sit without a UI entry, and gives them one. Only the
 * first goal's targets are highlighted, through AttentionService. UI entries on the goals panel
 * are added and removed by CommandSequencerAction commands, which the sequencer runs from Update,
 * some of them with delays and fades.
 */
using System;
using System.Collections.Generic;
using GartaLin.Classes;
using UnityEngine;
using GartaLin.Classes.Goals;
using System.Collections;
using System.Linq;
using System.Reflection;
using UniRx;
using uFrame.IOC;
using uFrame.Kernel;
using GartaLin.Components;
using GartaLin.Interfaces;

namespace GartaLin.Services
{


    public class GoalUpdateAttentionCmd
    {
        public bool isUpdate;


    }

    public class GoalEventCmd
    {
        public string ev;
        public object[] data;
    }
    public class GoalService : SystemServiceMonoBehavior
    {
        [Inject]
        public PoolService poolService;

        [Inject]
        public AttentionService attentionService;

        public Transform panelTransform;
        public string poolName;

        /// <summary>
        /// Live goals in config order, and index 0 is the one highlighted. Hidden goals are kept
        /// here too and count toward the win check.
        /// </summary>
        List<BaseGoal> currentGoals = new List<BaseGoal>();
        /// <summary>
        /// Ids of retired goals; replaced by a new list on each game scene load.
        /// </summary>
        List<string> completedGoals = new List<string>();

        CommandSequencer sequencer = new CommandSequencer();
        /// <summary>
        /// Reused by HighlightNextGoal, which clears it on each call before passing it to
        /// AttentionService.
        /// </summary>
        List<IHintable> tmpListToHighlight = new List<IHintable>();
        /// <summary>
        /// UI entries on the panel; the sequencer commands fill and empty it, and GetUIGoalFor
        /// reads it.
        /// </summary>
        public List<UIGoalEntity> currentUIGoals = new List<UIGoalEntity>();
        public override void Setup()
        {
            base.Setup();
            // Only loads whose root is a GameScene rebuild the goals.
            this.OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Loaded && x.SceneRoot is GameScene).Subscribe(x =>
            {
                completedGoals = new List<string>();
                CreateGoals();

            });

            this.OnEvent<LevelGameStart>().Subscribe(x =>
            {
                HighlightNextGoal();
            });
            this.OnEvent<GoalUpdateAttentionCmd>().Subscribe(x =>
            {
                HighlightNextGoal(x.isUpdate);
            });

            this.OnEvent<GoalEventCmd>().Subscribe(x =>
            {
                OnGoalEvent(x.ev, x.data);
            });

            // Any resource change may complete a goal, so completion is checked again.
            this.OnEvent<EventResourcesChanged>().Subscribe(x =>
            {

                UpdateGoals();
            });

            this.OnEvent<EventTaskCancelled>().Subscribe(x =>
            {
                HighlightNextGoal();

            });


            // InitUI runs last, and it needs an active goals-panel object with a template child in
            // the scene when Setup runs.
            InitUI();
        }

        /// <summary>
        /// Every goal sees every event, and completion is checked once after all of them have
        /// handled it.
        /// </summary>
        private void OnGoalEvent(string ev, params object[] data)
        {
            for (int i = 0; i < currentGoals.Count; i++)
            {
                currentGoals[i].OnEvent(ev, data);
            }
            UpdateGoals();


        }

        public string[] GetStringGoals()
        {
            // Hidden goals are left out of the descriptions.
            return currentGoals.Where(x => !x.accessor.GetBool("hidden", false)).Select(x => x.GetDescription()).ToArray();
        }

        /// <summary>
        /// Lazy: this enumerates currentGoals directly, so the caller must finish before any goal
        /// is removed, or List throws InvalidOperationException.
        /// </summary>
        public IEnumerable<string> GetIdGoals()
        {
            foreach (var item in currentGoals)
            {
                yield return item.id;
            }

        }

        public GameObject[] GetObjectGoals()
        {
            List<GameObject> gameObjects = new List<GameObject>();
            // Collects the targets of every goal, not just the highlighted one, with isUpdated
            // false.
            currentGoals.ForEach(x => gameObjects.AddRange(x.GetAttentionTargets(false)));

            return gameObjects.ToArray();
        }

        private void UpdateGoals()
        {
            List<BaseGoal> tmpList = null;
            // Completed goals are gathered first and retired in a second loop, because retiring
            // removes them from currentGoals; job_done plays once for each completed goal.
            for (int i = 0; i < currentGoals.Count; i++)
            {

                if (currentGoals[i].IsComplete())
                {
                    if (tmpList == null)
                        tmpList = new List<BaseGoal>();
                    tmpList.Add(currentGoals[i]);
                    SoundManager.GetInstance().PlaySound("job_done");

                }
            }
            if (tmpList != null)
            {
                for (int i = 0; i < tmpList.Count; i++)
                {

                    DehighlightGoal(tmpList[i]);
                    completedGoals.Add(tmpList[i].id);
                    tmpList[i].Stop();
                    currentGoals.Remove(tmpList[i]);
                    var accessor = tmpList[i].accessor;
                    // The UI entry is removed only for goals that activate others; the rest keep
                    // their entry, which UpdateUIGoals refreshes.
                    if (accessor.GetStringArray("activate").Length > 0)
                    {
                        RemoveUIGoal(tmpList[i]);


                    }

                    var newGoals = accessor.GetStringArray("activate");

                    for (int j = 0; j < newGoals.Length; j++)
                    {
                        CreateGoalById(newGoals[j]);
                    }


                    // Checked after each retired goal; hidden goals still in the list hold off the
                    // win.
                    if (currentGoals.Count == 0)
                    {
                        SoundManager.GetInstance().PlaySound("game_complete");
                        Publish(new LevelGameWin());
                    }
                }

            }
            // Runs on every call, whether or not a goal completed: all UI entries are refreshed,
            // then the highlight is chosen again.
            UpdateUIGoals();
            HighlightNextGoal();
        }

        private void CreateGoalById(string id)
        {
            // Finds an existing goal by id, normally a hidden one built by CreateGoals, and queues
            // an animated UI entry for it; unknown ids do nothing.
            var goal = currentGoals.Find(x => x.id == id);
            if (goal != null)
            {
                AddUIGoal(goal, true);

            }
        }

        IniSectionAccessor FindGoalAccessorById(string id)
        {
            // Returns the first goal section of the level whose id matches, or null.
            var goals = uFrameKernel.Container.Resolve<LevelSettingsService>().levelConfig.GetStringArray("goal");
            for (int i = 0; i < goals.Length; i++)
            {
                var accessor = ConfigDatabase.instance.GetSection("levelbalance", goals[i]);
                if (accessor.GetString("id", string.Empty) == id) return accessor;
            }
            return null;
        }

        private void CreateGoals()
        {

            var goals = uFrameKernel.Container.Resolve<LevelSettingsService>().levelConfig.GetStringArray("goal");

            // Replaces the whole list, so goals from the previous scene are no longer referenced.
            currentGoals = new List<BaseGoal>();
            for (int i = 0; i < goals.Length; i++)
            {
                var accessor = ConfigDatabase.instance.GetSection("levelbalance", goals[i]);
                // Hidden goals are built the same way but get no UI entry until an activate list
                // names them.
                if (!accessor.GetBool("hidden", false))
                {

                    var typeName = "GartaLin.Classes.Goals." + accessor.GetString("type", string.Empty);
                    // throwOnError and ignoreCase are both true, so an unknown type name throws
                    // instead of returning null, and letter case is ignored. The goal class needs
                    // a constructor that accepts the section accessor.
                    var type = Assembly.GetExecutingAssembly().GetType(typeName, true, true);
                    currentGoals.Add(Activator.CreateInstance(type, accessor) as BaseGoal);
                    AddUIGoal(currentGoals[currentGoals.Count - 1]);
                }
                else
                {
                    var typeName = "GartaLin.Classes.Goals." + accessor.GetString("type", string.Empty);
                    var type = Assembly.GetExecutingAssembly().GetType(typeName, true, true);
                    currentGoals.Add(Activator.CreateInstance(type, accessor) as BaseGoal);
                }

            }
        }


        public void DehighlightGoal(BaseGoal goal)
        {
            var targets = goal.GetTargets();

            if (targets != null)
                for (int j = 0; j < targets.Length; j++)
                {
                    // Only targets with an IHintable can have a highlight to hide.
                    if (targets[j].GetComponent<IHintable>() != null)
                    {
                        Publish(new HideAttentionCmd() { target = targets[j].GetComponent<IHintable>() });

                    }
                }
        }
        /// <summary>
        /// Выделить цель по задаче.
        /// </summary>
        public void HighlightNextGoal(bool isUpdated = false)
        {
            if (currentGoals.Count > 0)
            {
                // Only the first goal is highlighted; when no goals remain, Show is not called and
                // earlier highlights are left as they are.
                tmpListToHighlight.Clear();

                var goal = currentGoals[0];
                var targets = goal.GetAttentionTargets(isUpdated);
                if (targets != null)
                {
                    for (int j = 0; j < targets.Length; j++)
                    {
                        var target = targets[j].GetComponent<IHintable>();

                        // && short-circuits, so ResourceMapEntity is read only for targets with an
                        // IHintable. Targets with no work available or with a pending task are
                        // skipped.
                        if (target != null
                        && targets[j].GetComponent<ResourceMapEntity>().IsWorkAvailable()
                        && !targets[j].GetComponent<ResourceMapEntity>().IsTaskPending())
                        {
                            tmpListToHighlight.Add(target);
                        }
                    }
                }
                // Called even with an empty list when the goal has no usable targets.
                attentionService.Show(tmpListToHighlight);


            }

        }
        #region UI
        public void InitUI()
        {

            // The panel's first child is the template: its name becomes the pool key that the UI
            // commands fetch by, and it is hidden so only pooled copies show.
            panelTransform = GameObject.Find("goals-panel").transform;
            poolName = panelTransform.GetChild(0).name;
            poolService.Register(panelTransform.GetChild(0).gameObject.GetComponent<UIGoalEntity>(), 0);
            panelTransform.GetChild(0).gameObject.SetActive(false);
            this.OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Unloaded).Subscribe(x =>
            {

                currentUIGoals.Clear();
            });
        }
        public void Update()
        {
            // Advances the queued UI commands once per frame.
            sequencer.Update();
        }
        public void AddUIGoal(BaseGoal goal, bool animated = false)
        {
            // Initial goals get an immediate entry, and activated ones get the delayed fade-in.
            if (!animated)
                sequencer.PushCmd(new CreateGoalCmd(this, goal));
            else
                sequencer.PushCmd(new CreateGoalAnimatedCmd(this, goal));

        }


        public UIGoalEntity GetUIGoalFor(BaseGoal goal)
        {
            for (int i = 0; i < currentUIGoals.Count; i++)
            {
                // Matches by goal reference; returns null when the goal has no entry.
                if (currentUIGoals[i].goal == goal) return currentUIGoals[i];

            }


            return null;
        }
        public void RemoveUIGoal(BaseGoal goal)
        {
            sequencer.PushCmd(new RemoveGoalCmd(this, goal));

        }
        public void UpdateUIGoals()
        {
            for (int i = 0; i < currentUIGoals.Count; i++)
            {
                currentUIGoals[i].UpdateState();

            }

        }


        #endregion

    }
    /// <summary>
    /// Adds a goal's UI entry in a single Update call and reports done straight away.
    /// </summary>
    class CreateGoalCmd : CommandSequencerAction
    {
        BaseGoal goal;
        GoalService service;
        public CreateGoalCmd(GoalService service, BaseGoal goal)
        {
            this.service = service;
            this.goal = goal;
        }


        public override bool Update()
        {
            UIGoalEntity uiGoal = service.poolService.Fetch(service.poolName) as UIGoalEntity;
            uiGoal.goal = goal;
            Vector3 tmp = uiGoal.transform.localPosition;
            // Only z is reset, so the fetched x and y are kept, and scale is forced to one.
            tmp.z = 0;
            uiGoal.transform.localPosition = tmp;
            uiGoal.transform.localScale = Vector3.one;
            service.currentUIGoals.Add(uiGoal);
            uiGoal.UpdateState();
            return true;
        }
    }
    class CreateGoalAnimatedCmd : CommandSequencerAction
    {
        BaseGoal goal;
        GoalService service;
        /// <summary>
        /// Set by the coroutine when the fade-in ends; Update returns it as the done signal.
        /// </summary>
        bool completeFlag;
        bool isCoroutineStarted;
        /// <summary>
        /// Seconds to wait before the entry starts to appear.
        /// </summary>
        float timeout = 0.5f;
        public CreateGoalAnimatedCmd(GoalService service, BaseGoal goal)
        {
            this.service = service;
            this.goal = goal;

        }

        /// <summary>
        /// Fetches and registers the entry, grows its preferred width from 0 to its measured width
        /// over about one second, then fades it in over about another second. With the 0.5 second
        /// delay, the command takes about 2.5 seconds.
        /// </summary>
        public IEnumerator _ShowCoroutine()
        {
            UIGoalEntity uiGoal = service.poolService.Fetch(service.poolName) as UIGoalEntity;
            uiGoal.goal = goal;
            Vector3 tmp = uiGoal.transform.localPosition;
            tmp.z = 0;
            uiGoal.transform.localPosition = tmp;
            uiGoal.transform.localScale = Vector3.one;
            service.currentUIGoals.Add(uiGoal);
            uiGoal.UpdateState();
            if (uiGoal != null)
            {
                var canvasGroup = uiGoal.GetComponent<CanvasGroup>();
                var layoutElement = uiGoal.GetComponent<UnityEngine.UI.LayoutElement>();
                canvasGroup.alpha = 0;
                float t = 0;
                // The canvases are updated first so sizeDelta.x holds the laid-out width before
                // preferredWidth is set to 0.
                Canvas.ForceUpdateCanvases();
                float startSize = uiGoal.GetComponent<RectTransform>().sizeDelta.x;
                layoutElement.preferredWidth = 0;
                while (t < 1)
                {

                    layoutElement.preferredWidth = Mathf.Lerp(0, startSize, t);
                    t += Time.deltaTime;
                    yield return null;
                }
                // -1 unsets the preferred width and hands sizing back to the layout.
                layoutElement.preferredWidth = -1;
                t = 0;
                while (t < 1)
                {

                    canvasGroup.alpha = Mathf.Lerp(0, 1, t);
                    t += Time.deltaTime;
                    yield return null;
                }
                canvasGroup.alpha = 1;
                completeFlag = true;

            }
            yield return null;

        }


        public override bool Update()
        {

            // Counts down the delay, then starts the coroutine on the service exactly once,
            // because this command is not a MonoBehaviour. It reports finished only when
            // completeFlag is set.
            timeout -= Time.deltaTime;
            if (timeout > 0)
                return false;
            if (!isCoroutineStarted)
            {
                isCoroutineStarted = true;
                service.StartCoroutine(_ShowCoroutine());
            }
            return completeFlag;
        }
    }




    /// <summary>
    /// Removes a goal's UI entry after a 1.5 second delay: it fades the entry out over about one
    /// second, collapses its width over about another, then releases it to the pool.
    /// </summary>
    class RemoveGoalCmd : CommandSequencerAction
    {

        BaseGoal goal;
        GoalService service;
        bool completeFlag;
        bool isCoroutineStarted;
        float timeout = 1.5f;
        public RemoveGoalCmd(GoalService service, BaseGoal goal)
        {
            this.service = service;
            this.goal = goal;

        }

        public IEnumerator _HideCoroutine()
        {
            // When the goal has no entry, the command simply completes.
            UIGoalEntity uiGoal = service.GetUIGoalFor(goal);
            if (uiGoal != null)
            {
                var canvasGroup = uiGoal.GetComponent<CanvasGroup>();
                var layoutElement = uiGoal.GetComponent<UnityEngine.UI.LayoutElement>();
                float t = 0;
                while (t < 1)
                {

                    canvasGroup.alpha = Mathf.Lerp(1, 0, t);
                    t += Time.deltaTime;
                    yield return null;
                }
                float startSize = uiGoal.GetComponent<RectTransform>().sizeDelta.x;
                t = 0;
                while (t < 1)
                {

                    layoutElement.preferredWidth = Mathf.Lerp(startSize, 0, t);
                    t += Time.deltaTime;
                    yield return null;
                }
                // The entry is released and forgotten, then preferredWidth and alpha are reset so
                // a later fetch of the same object starts full-size and opaque.
                service.poolService.Release(uiGoal);
                service.currentUIGoals.Remove(uiGoal);
                layoutElement.preferredWidth = -1;
                canvasGroup.alpha = 1;

            }
            completeFlag = true;
            yield return null;

        }


        public override bool Update()
        {

            // Same delay-then-start-once pattern as CreateGoalAnimatedCmd.Update, with a 1.5
            // second delay.
            timeout -= Time.deltaTime;
            if (timeout > 0)
                return false;
            if (!isCoroutineStarted)
            {
                isCoroutineStarted = true;
                service.StartCoroutine(_HideCoroutine());
            }
            return completeFlag;
        }
    }

}

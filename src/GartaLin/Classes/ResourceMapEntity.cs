/*
 * Base behaviour for a tappable map object that workers are sent to. A tap asks TaskService to
 * queue a task for it. The task's life cycle comes back through OnTaskStatus, which publishes
 * marker, hint, FX and time-bar commands. On FINISHED it calls OnTaskFinished, which awards score,
 * stars and achievement counters, unlinks the object from the path and, unless
 * deactivateOnFinished is off, deactivates it. Per-object settings are read in LoadConfig, and
 * services are resolved in KernelLoaded. Awake wires the event subscriptions and the idle
 * highlight timer, and subclasses change behaviour by overriding the virtual checks and
 * OnTaskFinished.
 */
using GartaLin.Services;
using UnityEngine;
using GartaLin.Interfaces;
using UniRx;
using System;

namespace GartaLin.Classes
{
    public class ResourceMapEntity : MapEntity, IHintable, ITaskTarget, IOutlineHintable
    {
        /// <summary>
        /// Bounds in seconds for the random delay between idle highlight checks in Update; each
        /// reset draws a new value between 7 and 15, so objects drift out of step instead of
        /// pulsing together.
        /// </summary>
        private const float min_ah_timeout_c = 7;
        private const float max_ah_timeout_c = 15;
		/// <summary>
		/// Seconds left until Update next tries AnimateShaderHighlight; a new random value is drawn
		/// after every expiry, whether or not the highlight ran.
		/// </summary>
		[HideInInspector]
		public float ah_timeout;

		/// <summary>
		/// Set only when the task reaches RUNNING and never cleared here; OnTaskFinished shows
		/// repairText only when this is true.
		/// </summary>
		protected bool isNeedShowRepairText;

		/// <summary>
		/// Last condition in IsNeedHighlight; turning it off stops the idle shader highlight
		/// without affecting tasks.
		/// </summary>
		public bool isHighlightingAvailable = true;

        /// <summary>
        /// Number of stars thrown from the FX point when a task finishes; zero or less throws none.
        /// </summary>
        public int starCount;

        /// <summary>
        /// Localisation key shown as floating text with the repair FX on finish; LoadConfig only
        /// replaces it when the config has a non-empty repairtext entry.
        /// </summary>
        [HideInInspector]
        public string repairText = string.Empty;

        [HideInInspector]
        public int workerCount = 1;

        [HideInInspector]
        public WorkerEntity.eWorkerType workerType;

        /// <summary>
        /// Action duration read from actiontime, which defaults to 0 there even though the field
        /// starts at 1. It becomes the progress FX timeout, and values above 1 turn on the time
        /// bar.
        /// </summary>
        [HideInInspector]
        public float interactCount = 1;

        /// <summary>
        /// Action index read from actionidx as an int and stored as a float.
        /// </summary>
        [HideInInspector]
        public float interactAction;

        /// <summary>
        /// Resource lists filled from the require, produce and willproduce config entries; the
        /// getters return these same arrays, not copies.
        /// </summary>
        [HideInInspector]
        public Resource[] require = new Resource[0];

        [HideInInspector]
        public Resource[] produce = new Resource[0];

        [HideInInspector]
        public Resource[] willProduce = new Resource[0];

        [HideInInspector]
        public float restoreTime;

        /// <summary>
        /// Local-space offsets that the position getters turn into world points with
        /// TransformPoint, so they follow the object's position, rotation and scale.
        /// </summary>
        [HideInInspector]
        public Vector3 taskMarkerOffset;

        [HideInInspector]
        public Vector3 hintPointOffset;

        [HideInInspector]
        public Vector3 outlineHintPointOffset;

        [HideInInspector]
        public Vector3 progressBarPointOffset;

        [HideInInspector]
        public Vector3 fxPointOffset;

        /// <summary>
        /// When true, OnTaskFinished deactivates the GameObject; subclasses that keep the object
        /// visible after completion clear it in Awake.
        /// </summary>
        public bool deactivateOnFinished = true;

		/// <summary>
		/// When true, OnTaskFinished publishes PathRemoveObjectLinkCmd for this object.
		/// </summary>
		protected bool removeFromPathOnFinished = true;

        /// <summary>
        /// Controls the small punch-scale shake on a tap whose task could not be pushed.
        /// </summary>
        protected bool punchScaleOnClick = true;

        protected SpellService _spellService;

		protected bool usedByWorker;

        /// <summary>
        /// Null when the object has no PlayMaker machine, so every SendEvent call is guarded.
        /// </summary>
        protected PlayMakerFSM fsm;

        /// <summary>
        /// Points published with PushScoreCmd on every finish; read from the score key, default 10.
        /// </summary>
        protected int score;

        /// <summary>
        /// FX names, where an empty string skips that effect. fxProgress plays while the task runs
        /// and fxProgressSpell is added only during the WORK_FAST spell.
        /// </summary>
        public string fxProgress;

        public string fxProgressSpell;

        public string fxFinished;

        public string fxHit;

        /// <summary>
        /// Sound keys for the worker's hit event and for completion; enableSound gates only the hit
        /// sound.
        /// </summary>
        public string hitSound;

        public string finalSound;

        public bool enableSound = true;

		/// <summary>
		/// Localisation keys for the header and resource list captions; LoadConfig defaults each to
		/// the entity id plus a suffix.
		/// </summary>
		private string requireHeader;

		private string produceHeader;

        private string willProduceHeader;

		private string stackHeader;
		
        private string header;

        /// <summary>
        /// Master switch for taps and work availability; Enable, Disable and ToggleEnabled only set
        /// this flag.
        /// </summary>
        public bool isEnabled = true;

        /// <summary>
        /// Lazily generated by GetGuid and separate from the inherited guid used for events, goals
        /// and arrows.
        /// </summary>
        private string mGuid;

        private iTween cachedTween;

        /// <summary>
        /// Lets hover and taps still react while isEnabled is false: hover runs the normal enter
        /// path and a tap sends OnInputDownDisabled.
        /// </summary>
        public bool eventOnDisabled;

        /// <summary>
        /// When true, the worker's hit event disables every sprite renderer, so the object vanishes
        /// at the first hit while staying active.
        /// </summary>
        public bool hideOnHit;

        /// <summary>
        /// Realtime of the last tap that tried to push a task; OnInputDown measures the 0.4 s
        /// cancel window from it.
        /// </summary>
        protected float latestClickTime;

		/// <summary>
		/// Cached iTween component that PunchUp checks before starting a move. Unity's == treats a
		/// destroyed component as null, so it is looked up again after one is removed.
		/// </summary>
		private iTween currentTween
		{
			get 
			{
				if (cachedTween == null)
				{
					cachedTween = GetComponent<iTween>();
				}
				return cachedTween;
			}
		}

		/// <summary>
		/// Set by OnTaskFinished and never cleared here; subclasses use it to refuse further taps
		/// and work.
		/// </summary>
		protected bool isTaskCompleted;
        
		private Services.HelperService _helperService;

        /// <summary>
        /// Resolves HelperService from the uFrame container on first use and reuses it afterwards.
        /// </summary>
        public Services.HelperService HelperService
        {
            get
            {
                if (_helperService == null)
                    _helperService = uFrame.Kernel.uFrameKernel.Container.Resolve<Services.HelperService>();

                return _helperService;
            }
        }

        /// <summary>
        /// Values handed to the hint display through GetHintScale and GetHintType.
        /// </summary>
        public float hintScale = 1f;

        public Services.eHintType hintType;

        /// <summary>
        /// When true, Awake subscribes to path changes to show a helper arrow while no task targets
        /// this object; the PENDING status hides the arrow again.
        /// </summary>
        public bool arrowHighlight;

        public override void Awake()
        {
            base.Awake();
            iTween.Init(this.gameObject);
            // The first countdown also starts at a random point, so objects loaded together do not
            // all highlight at once.
            ah_timeout = UnityEngine.Random.Range(min_ah_timeout_c, max_ah_timeout_c);
            fsm = GetComponent<PlayMakerFSM>();
            this.gameObject.AddComponent<GartaLin.Components.Highlighter>();
            this.OnEvent<EventResourcesChanged>().Subscribe(x =>
                {
                    OnResourcesChanged();
                });

            // Location depends on path connectivity, so it is recomputed each time a path finishes
            // loading.
            this.OnEvent<EventPathLoaded>().Subscribe(x =>
                {
                    OnPathLoaded();
                });

            // Subscribed only if arrowHighlight is already set at Awake; setting it later adds no
            // subscription.
            if (arrowHighlight)
            {
                this.OnEvent<EventPathChanged>().Subscribe(x =>
                {
                    var taskService = uFrame.Kernel.uFrameKernel.Container.Resolve<TaskService>();
                    // The arrow appears only when TaskService reports the object as available and
                    // no task targets it yet.
                    if (taskService.IsAvailable(this))
                    {
                        if (taskService.GetTaskForTarget(this) == null)
                        {
                            uFrame.Kernel.uFrameKernel.Container.Resolve<HelperService>().ShowArrow(guid, this);
                        }
                    }
                   
                });
            }

            this.OnEvent<SetEnableEvent>().Subscribe(x =>
                {
                    // An event carrying this entity's own guid leaves its colliders unchanged. Any
                    // other guid sets every child Collider2D, inactive ones included, to
                    // x.enabled.
                    if (guid == x.guid)
                        return;

                    var colliders = GetComponentsInChildren<Collider2D>(true);
                    foreach (var collider in colliders)
                    {
                        collider.enabled = x.enabled;
                    }
                });
        }

        /// <summary>
        /// Always true here; subclasses override it to refuse task orders.
        /// </summary>
        public virtual bool CanOrderTask()
        {
            return true;
        }

        /// <summary>
        /// Checked by OnInputEnter before the hint commands; ResourceRepairable ties it to having a
        /// next state.
        /// </summary>
        protected virtual bool IsNeedShowHint()
        {
            return true;
        }

        /// <summary>
        /// Nudges the object up 0.05 units and back along a two-point path in 0.2 s. The path is
        /// built from the current position, so starting it mid-tween would leave the object
        /// displaced; a running tween therefore skips it.
        /// </summary>
        public void PunchUp()
        {
            if (currentTween == null || !currentTween.isRunning)
                iTween.MoveTo(gameObject, iTween.Hash("time", 0.2f, "movetopath", true, "easetype", "linear", "path", new[] { transform.position + Vector3.up * (0.05f), transform.position }));
        }

        public void Enable()
        {
            isEnabled = true;
        }

        public void Disable()
        {
            isEnabled = false;
        }

        public override void Update()
        {
            base.Update();
            // Example: a timeout of 9.3 s at 60 fps reaches zero after about 558 frames. The
            // highlight then runs only if IsNeedHighlight passes, and a fresh delay is drawn
            // either way.
            ah_timeout -= Time.deltaTime;
            if (ah_timeout < 0f)
            {
                if (this.IsNeedHighlight())
                {
                    this.AnimateShaderHighlight();
                }
                ah_timeout = UnityEngine.Random.Range(min_ah_timeout_c, max_ah_timeout_c);
            }
        }

        /// <summary>
        /// The default task pushed onto the worker's Brain is a single CharacterInteractionTask;
        /// subclasses can push different tasks.
        /// </summary>
        public virtual void SetupTask(Brain brain)
        {
            brain.PushTask(new Classes.CharacterActions.CharacterInteractionTask());
        }

        /// <summary>
        /// Empty by default; subclasses may push tasks here.
        /// </summary>
        public virtual void SetupPreTask(Brain brain)
        {

        }

        /// <summary>
        /// Reacts only to the worker animator's hit event. It plays the hit FX and sound if
        /// configured, publishes OnResourceHitEvent, punches the object and, with hideOnHit, hides
        /// its sprites.
        /// </summary>
        public virtual void OnWorkerAnimatorEvent(string ev)
        {
            if (ev == "hit")
            {
                if (!string.IsNullOrEmpty(this.fxHit))
                {
                    Publish(new Services.PlayFXCmd() { fxName = this.fxHit, position = this.GetFXPosition() });
                }

                if (!string.IsNullOrEmpty(this.hitSound))
                {
                    if (enableSound)
                    {
                        Services.SoundManager.GetInstance().PlaySound(hitSound, false);
                    }
                    
                }

                Publish(new OnResourceHitEvent() { target = this });

                this.PunchUp();
                if (hideOnHit)
                {
                    // spriteRenderers is inherited; null entries are skipped.
                    for (var i = 0; i < spriteRenderers.Length; i++)
                    {
                        if (spriteRenderers[i] != null)
                            spriteRenderers[i].enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Always true here; a hook that subclasses can override.
        /// </summary>
        public virtual bool IsWorkAvailableForBot()
        {
            return true;
        }

		/// <summary>
		/// Every condition must hold: a non-empty guid, available work, none of the four excluded
		/// types, and isHighlightingAvailable. The checks use is, so subclasses of those types are
		/// excluded too.
		/// </summary>
		public virtual bool IsNeedHighlight ()
		{
            return !string.IsNullOrEmpty(this.guid) && this.IsWorkAvailable() && !(this is ProducingBuilding) && !(this is MineBuilding) && !(this is LivingBuilding) && !(this is BaseEnemy) && isHighlightingAvailable;
		}

        protected GameObject _mainBuilding;

		public void OnResourcesChanged()
		{
			
		}
        

        /// <summary>
        /// Finds the MainBuilding once and caches its GameObject; a MainBuilding must exist in the
        /// scene when this is first called.
        /// </summary>
        public GameObject GetMainBuilding()
        {
            if (_mainBuilding == null)
            {
                _mainBuilding = FindObjectOfType<MainBuilding>().gameObject;
            }

            return _mainBuilding;
        }

        protected GameObject _universalBuilding;

        /// <summary>
        /// Unlike GetMainBuilding, this returns null when no UniversalBuilding exists and searches
        /// again on the next call.
        /// </summary>
        public GameObject GetUniversalBuilding()
        {
            if (_universalBuilding == null)
            {
                var ub = FindObjectOfType<UniversalBuilding>();
                if (ub != null)
                {
                    _universalBuilding = ub.gameObject;
                }
            }
            return _universalBuilding;
        }

        public virtual void OnPathLoaded()
        {
            // The result is cached, so GetLocation and CheckCurrentLocation do not repeat the path
            // query.
            _location = this.CheckLocation();
        }

        protected LocationService.ELocation CheckLocation()
        {
            // The main building itself always counts as the main location. For any other object a
            // PathRequestValid is published and its result read right after Publish, so the answer
            // depends on a handler filling it during that call. A path from the main building
            // means MainLocation; otherwise the object is AdditionalLocation.
            if (this.GetMainBuilding() == this.gameObject)
			{
				return LocationService.ELocation.MainLocation;
			}
			PathRequestValid pathRequestValid = new PathRequestValid{
				from = this.GetMainBuilding(),
				to = this.gameObject
			};
			Publish(pathRequestValid);
			if (pathRequestValid.result)
			{
				return LocationService.ELocation.MainLocation;
			}
			return LocationService.ELocation.AdditionalLocation;
        }

		/// <summary>
		/// True when LocationService's current location matches this object's cached one;
		/// KernelLoaded must have set _locationService and OnPathLoaded must have set _location.
		/// </summary>
		public bool CheckCurrentLocation ()
		{
			return this._locationService.GetLocation() == this._location;
		}
        

		protected LocationService.ELocation _location;

		private LocationService _locationService;
        

		public LocationService.ELocation GetLocation()
		{
			return this._location;
		}

		/// <summary>
		/// Creates a random GUID string on the first call and returns the same string for this
		/// instance afterwards.
		/// </summary>
		public string GetGuid()
		{
			if (string.IsNullOrEmpty(this.mGuid))
			{
				this.mGuid = Guid.NewGuid().ToString();
			}
			return this.mGuid;
		}

		/// <summary>
		/// Uses activeSelf, so an object whose own flag is on still counts as available under an
		/// inactive parent.
		/// </summary>
		public virtual bool IsWorkAvailable ()
		{
            return isEnabled && this.gameObject.activeSelf;
		}

        public override void LoadConfig()
        {
            base.LoadConfig();
            // Parses workertype case-insensitively with WORKER as the default; a name that is not
            // an eWorkerType member makes Enum.Parse throw.
            this.workerType = (WorkerEntity.eWorkerType)Enum.Parse(typeof(WorkerEntity.eWorkerType), this.config.GetString("workertype", "WORKER"), true);

            var rText = this.config.GetString("repairtext", string.Empty);
            // Only a non-empty value replaces repairText, so an earlier value survives configs
            // without the key.
            if (!string.IsNullOrEmpty(rText))
                this.repairText = rText;

            this.finalSound = this.config.GetString("soundfinal", string.Empty);
            this.hitSound = this.config.GetString("soundhit", string.Empty);

            this.workerCount = this.config.GetInt("workercount", 1);
            this.interactAction = this.config.GetInt("actionidx", 0);
            // actiontime defaults to 0, which gives no time bar and a zero FX timeout.
            this.interactCount = this.config.GetFloat("actiontime", 0f);
            this.require = this.config.GetResources("require");
            this.produce = this.config.GetResources("produce");
            this.willProduce = this.config.GetResources("willproduce");

            this.restoreTime = this.config.GetFloat("restoretime", 1f);
			// Header keys default to the id plus a suffix; for an id of well, the header key
			// becomes well.header, and the getters resolve it through TR._.
			this.header = this.config.GetString("header", this.id + ".header");
			this.requireHeader = this.config.GetString("requireheader", this.id + ".require");
            this.produceHeader = this.config.GetString("produceheader", this.id + ".produce");
            this.willProduceHeader = this.config.GetString("willproduceheader", this.id + ".willproduce");
			this.stackHeader = this.config.GetString("stackheader", this.id + ".stack");
			this.score = this.config.GetInt("score", 10);
        }

        /// <summary>
        /// Resolves the spell and location services; the RUNNING branch of OnTaskStatus and
        /// CheckCurrentLocation depend on these being set first.
        /// </summary>
        public override void KernelLoaded()
        {
            base.KernelLoaded();
			this._spellService = uFrame.Kernel.uFrameKernel.Container.Resolve<SpellService> ();
			this._locationService = uFrame.Kernel.uFrameKernel.Container.Resolve<LocationService> ();
        }

        /// <summary>
        /// Returns true as soon as any type in resources matches any type in produce, checking
        /// every pair. Example: with produce {wood} and resources {stone, wood}, it returns true at
        /// the second item. An empty resources array returns false, and resources itself must not
        /// be null.
        /// </summary>
        public bool CanProduce(Resource[] resources)
        {
            if (this.produce != null)
            {
                for (var i = 0; i < resources.Length; i++)
                {
                    for (var k = 0; k < this.produce.Length; k++)
                    {
                        if (resources[i].Type == this.produce[k].Type)
                            return true;
                    }
                }
            }
            return false;
        }

        public void ToggleEnabled(bool flag)
        {
            this.isEnabled = flag;
        }
        
        public override void OnInputEnter ()
        {
            // Hover is handled when the object is enabled or eventOnDisabled is set. Both hints
            // appear only when there is no task or the task has finished, and only if
            // IsNeedShowHint agrees.
            if (isEnabled || eventOnDisabled)
            {
                base.OnInputEnter();
                var task = uFrame.Kernel.uFrameKernel.Container.Resolve<TaskService>().GetTaskForTarget(this);
                if (task == null || task.status == Task.eTaskStatus.FINISHED)
                {
                    if (IsNeedShowHint())
                    {
                        this.Publish(new ShowHintCmd() { target = this });
                        this.Publish(new ShowOutlineHintCmd() { target = this });
                    }
                }
            }

        }

        public override void  OnInputExit()
	    {
            // Always hides both hints, whether or not enter showed them, so none linger after the
            // pointer leaves.
            base.OnInputExit();
            this.Publish(new HideHintCmd() { target = this });
            this.Publish(new HideOutlineHintCmd() { target = this });
	    }

        public virtual bool IsTaskPending()
        {
            var taskService = uFrame.Kernel.uFrameKernel.Container.Resolve<TaskService>();
            var task = taskService.GetTaskForTarget(this);
            // A task in any status other than CANCELLED counts as pending, FINISHED included.
            return task != null && !(task.status == Task.eTaskStatus.CANCELLED);
        }

        // If you touch on the object.
        public override void OnInputDown()
        {
            // A tap with no task for this object tries to push one: success punches it up, and
            // failure shakes it and shows the error marker. A tap while a task exists cancels it
            // only after more than 0.4 s since the pushing tap. Example: a push at 10.0 s, then a
            // tap at 10.3 s is ignored and a tap at 10.5 s cancels.
            if (this.isEnabled)
            {
                float delta = Time.realtimeSinceStartup - latestClickTime;

                var taskService = uFrame.Kernel.uFrameKernel.Container.Resolve<TaskService>();
                Task ts = taskService.GetTaskForTarget(this);
                if (ts == null)
                {
                    // Recorded only when a push is attempted, so the 0.4 s window is measured from
                    // that tap.
                    latestClickTime = Time.realtimeSinceStartup;
                    var retVal = taskService.TryPushTask(this, false);

                    if (retVal)
                    {
                        this.PunchUp();

                    }
                    else
                    {
                        if (punchScaleOnClick)
                        {
                            iTween.PunchScale(gameObject, iTween.Hash("amount", Vector3.one * 0.1f));
                        }

                    }
                    if (!retVal && ts == null)
                    {
                        this.Publish(new ShowTaskMarkerErrorCmd() { target = this });
                    }
                }
                else
                {
                    if (delta > 0.4f)
                    {
                        this.OnInputDownAlternate();
                    }
                }

            }
            else
            {
                if (eventOnDisabled)
                {
                    // Reaches any component on this object that defines OnInputDownDisabled, the
                    // empty one below included; DontRequireReceiver avoids an error when none
                    // does.
                    this.gameObject.SendMessage("OnInputDownDisabled", SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        public virtual bool CanTransiteToPending()
        {
            return true;
        }

        public virtual eAvailableStatus OnTryPushTask()
        {
            return eAvailableStatus.PENDING;
        }

        public void OnInputDownDisabled()
        {

        }


		public override void OnInputDownAlternate()
		{
			// Cancelling goes through CancelTaskCmd with this object as the target, so the task
			// lookup is left to its handler.
			this.Publish(new CancelTaskCmd(){ taskTarget = this });
		}

        public virtual string GetHeader()
        {
			return TR._(this.header);

        }

        public virtual string GetDescription()
        {
			// Unlike the header getters, this uses TR.emptydefault on a key built from the id plus
			// .description.
			return TR.emptydefault(this.id + ".description");
        }

		public virtual Resource[] GetRequire()
		{
			return this.require;
		}

		public virtual Resource[] GetProduce()
		{
			return this.produce;
		}

		public virtual Resource[] GetWillProduce()
		{
			return this.willProduce;
		}

		public virtual Resource[] GetStack()
		{
			// A new empty array is returned on each call.
			return new Resource[0];
		}

		public virtual string GetRequireString()
		{
			return TR._(this.requireHeader);
		}

		public virtual string GetProduceString()
		{
			return TR._(this.produceHeader);
		}

        public virtual string GetWillProduceString()
        {
			return TR._(this.willProduceHeader);
        }

		public virtual string GetStackString()
		{
			return TR._(this.stackHeader);
		}

        public virtual Vector3 GetHintPosition()
        {
            return this.transform.TransformPoint(this.hintPointOffset);
        }

        public virtual Vector3 GetProgressBarPosition()
        {
            return this.transform.TransformPoint(this.progressBarPointOffset);
        }

        public virtual Vector3 GetFXPosition()
        {
            // World position of fxPointOffset, moved 5 units toward negative z.
            return this.transform.TransformPoint(this.fxPointOffset) + Vector3.back * 5f;
        }

        public virtual WorkerEntity.eWorkerType GetWorkerType()
        {
            return this.workerType;
        }

        public virtual int GetWorkerCount()
        {
            return this.workerCount;
        }

        public virtual void OnTaskStatus(Task.eTaskStatus taskStatus)
        {
            // Maps each task status to the visual commands for this object; PREPARING and
            // WAITING_OTHERS change nothing.
            switch (taskStatus)
            {
                case Task.eTaskStatus.FREE:
                    {
                        this.PunchUp();
                        // FREE shows the marker with isNormal set to false.
                        this.Publish(new ShowTaskMarkerCmd { target = this, isNormal = false });
                        this.Publish(new HideHintCmd() { target = this });
                        this.Publish(new HideOutlineHintCmd() { target = this });
                        this.Publish(new HideAttentionCmd() { target = this });
                        break;
                    }
                case Task.eTaskStatus.PENDING:
                    {
                        this.PunchUp();
                        // Hiding before showing replaces any current marker with the default form.
                        this.Publish(new HideTaskMarkerCmd() { target = this });
                        this.Publish(new ShowTaskMarkerCmd { target = this });
                        this.Publish(new HideHintCmd() { target = this });
                        this.Publish(new HideOutlineHintCmd() { target = this });
                        this.Publish(new HideAttentionCmd() { target = this });
                        if (this.arrowHighlight)
                        {
                            uFrame.Kernel.uFrameKernel.Container.Resolve<HelperService>().HideArrow(guid);
                        }
                        break;
                    }
                case Task.eTaskStatus.PREPARING:
                case Task.eTaskStatus.WAITING_OTHERS:
                    {

                        break;
                    }
                case Task.eTaskStatus.RUNNING:
                    {
                        this.Publish(new HideAttentionCmd() { target = this });
                        // Records that a real run happened, which later lets OnTaskFinished show
                        // repairText.
                        this.isNeedShowRepairText = true;
                        if (!string.IsNullOrEmpty(this.fxProgress))
                            this.Publish(new PlayFXCmd() { fxName = this.fxProgress, position = this.GetFXPosition(), timeout = this.GetInteractCount(), owner = this });

                        // The spell FX plays alongside fxProgress, but only if WORK_FAST is
                        // running when RUNNING arrives; both use the interact count as timeout.
                        if (!string.IsNullOrEmpty(this.fxProgressSpell) && this._spellService.IsSpellRunning(eSpellType.WORK_FAST))
                            this.Publish(new PlayFXCmd() { fxName = this.fxProgressSpell, position = this.GetFXPosition(), timeout = this.GetInteractCount(), owner = this });
                        this.Publish(new HideTaskMarkerCmd() { target = this });
                        // The time bar appears only for actions longer than 1: an actiontime of 1
                        // or 0.5 shows none, while 1.5 shows one. OnTaskProgress and the FINISHED
                        // branch use the same test.
                        if (this.GetInteractCount() > 1)
                            this.Publish(new ShowTimeBarCmd() { target = this });

                        if(fsm != null)
                            fsm.SendEvent("TASK_RUNNING");

                        break;
                    }
                case Task.eTaskStatus.CANCELLED:
                    {	
						this.Publish(new HideTaskMarkerCmd() { target = this });

                        break;
                    }
                case Task.eTaskStatus.FINISHED:
                    {
                        if (!string.IsNullOrEmpty(this.fxProgress))
                        {
                            this.Publish(new StopFxCmd() { owner = this });
                        }
                        if (!string.IsNullOrEmpty(this.finalSound))
                        {
                            Services.SoundManager.GetInstance().PlaySound(finalSound, false);
                        }
                        if (!string.IsNullOrEmpty(this.fxFinished))
                            this.Publish(new PlayFXCmd() { fxName = this.fxFinished, position = this.GetFXPosition(), owner = this});

						if (this.GetInteractCount() > 1)
							this.Publish(new HideTimeBarCmd() { target = this });
                        this.OnTaskFinished();
                        break;
                    }
            }
        }

		/// <summary>
		/// Re-runs hover handling when the pointer is already over this object, so hints reflect
		/// the new state without the pointer moving.
		/// </summary>
		public virtual void CheckInputEnter()
		{
			if (uFrame.Kernel.uFrameKernel.Container.Resolve<InputService>().GetObjectUnderMouse() == this.gameObject)
			{
				this.OnInputEnter();
                Debug.Log("Simulate input entering!");
			}
		}

		public virtual void RemoveFromPath()
		{
			this.Publish(new PathRemoveObjectLinkCmd(){target = this.gameObject});
		}

		public virtual void SimulateTaskComplete()
		{
            // Completes without a task run: it hides the hints, plays the finish FX and sound,
            // then calls OnTaskFinished. No RUNNING status occurs, so repairText shows only if an
            // earlier run set the flag.
            this.Publish(new HideHintCmd() { target = this });
            this.Publish(new HideOutlineHintCmd() { target = this });
			if (!string.IsNullOrEmpty(this.fxFinished))
				this.Publish(new PlayFXCmd() { fxName = this.fxFinished, position = this.GetFXPosition(), owner = this });
			if (!string.IsNullOrEmpty(this.finalSound))
			{
				Services.SoundManager.GetInstance().PlaySound(finalSound, false);
			}
			this.OnTaskFinished();
		}

        public virtual void OnTaskFinished()
        {
            // Finish sequence shared by real and simulated completion; subclasses call it from
            // their own overrides.
            if (this.config != null)
            {
                string tag = this.config.GetString("tag", string.Empty);
                if (!string.IsNullOrEmpty(tag))
                {
                    // A comma splits tag into one counter per part, upper-cased: a tag of
                    // tree,rock publishes TASK_COMPLETED_TREE and TASK_COMPLETED_ROCK. The parts
                    // are not trimmed.
                    if (tag.IndexOf(',') > -1)
                    {
                        string[] tags = tag.Split(',');
                        foreach (var _tag in tags)
                        {
                            this.Publish(new AchievementCounterEvent() { ev = "TASK_COMPLETED_" + _tag.ToUpper(), count = 1 });
                        }
                    }
                    else
                    {
                        this.Publish(new AchievementCounterEvent() { ev = "TASK_COMPLETED_" + tag.ToUpper(), count = 1 });
                    }
                }
            }
			
				// Score is pushed on every call, even without a config.
				this.Publish(new PushScoreCmd() { score = this.score });
			

            if (starCount > 0)
                this.Publish(new ThrowStarsCmd() { position = GetFXPosition(), count = starCount });
            isTaskCompleted = true;

            if (fsm != null)
                fsm.SendEvent("ON_RESOURCE_TASK_FINISHED");

            // The goal event carries the inherited guid, not GetGuid's value.
            this.Publish(new GoalEventCmd() { ev = "TASK_FINISHED", data = new object[] { guid } });
			if (removeFromPathOnFinished)
			{
				this.RemoveFromPath();
				
            }
			if (deactivateOnFinished)
			{
                this.gameObject.SetActive(false);
                // Sent after SetActive(false), so it follows the object going inactive.
                this.Publish(new GoalUpdateAttentionCmd());
			}
            if (!string.IsNullOrEmpty(this.repairText) && isNeedShowRepairText)
            {
                this.Publish(new PlayFXCmd() { position = this.GetFXPosition(), fxName = "fx-repairs" });
                this.Publish(new ShowFloatText() { position = this.GetFXPosition(), text = TR._(this.repairText) });
            }
			
            this.CheckInputEnter();
        }

        public float GetInteractCount()
        {
            return this.interactCount;
        }

        public float GetInteractAction()
        {
            return this.interactAction;
        }

        public Vector3 GetTaskMarkerPosition()
        {
            return this.transform.TransformPoint(this.taskMarkerOffset);
        }

        public eSoundMode GetInteractSoundMode()
        {
            // A soundmode above 0 selects looping; a missing or zero value means no loop.
            return this.config.GetInt("soundmode", 0) > 0 ? eSoundMode.LOOP_ON : eSoundMode.LOOP_OFF;
        }
        
        public string GetInteractSoundKey()
        {
            return this.config.GetString("soundkey", string.Empty);
        }

        public void OnTaskProgress(float progress)
        {
            // Forwards progress only when RUNNING showed a time bar, using the same interact-count
            // test.
            if (this.GetInteractCount() > 1)
                this.Publish(new UpdateTimebarProgressCmd() { target = this, progress = progress });
        }


        public virtual eHintType GetHintType()
        {
            return this.hintType;
        }

        public virtual float GetHintScale()
        {
            return this.hintScale;
        }

        public virtual Vector3 GetOutlineHintPosition()
        {
            return this.transform.TransformPoint(this.outlineHintPointOffset);
        }

        public virtual eAvailableStatus IsOutlineAvailable()
        {
            // Outline availability is TaskService's status for this object.
            return uFrame.Kernel.uFrameKernel.Container.Resolve<TaskService>().GetAvailableStatus(this);
        }
    }
}

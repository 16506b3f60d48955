/*
 * Collectible variant that, on finish, plays a gold FX and flies toward the first worker on its
 * task, shrinking and fading. With no worker it is deactivated at once. Awake clears
 * deactivateOnFinished so the base finish leaves it active, and isTaskCompleted then blocks taps
 * and work.
 */
using UnityEngine;
using GartaLin.Services;

namespace GartaLin.Classes
{
	public class ResourceMapEntityFlying : ResourceMapEntity
	{
		[HideInInspector]
		public bool isLerpState;
		[HideInInspector]
		public SpriteRenderer sprite;
		[HideInInspector]
		public Transform lerpTransform;
		[HideInInspector]
		public float lerpTimeout = 1f;

		public override void Awake()
		{
			base.Awake();
			deactivateOnFinished = false;
			sprite = GetComponentInChildren<SpriteRenderer>();
		}

		public override void OnInputDown ()
		{
            if (!isTaskCompleted)
            {
                base.OnInputDown();
            }
		}

		public override void OnTaskFinished()
		{
			base.OnTaskFinished();
			this.Publish(new PlayFXCmd(){position = transform.position, fxName = "fx-resources-gold"});
			var workers = uFrame.Kernel.uFrameKernel.Container.Resolve<WorkerManager>().GetWorkersForTaskTarget(this);
			if (workers.Length > 0)
			{
				this.isLerpState = true;
				this.lerpTransform = workers[0].transform;
				iTween.ScaleTo(this.gameObject, iTween.Hash("scale", Vector3.one * 0.3f, "time", 1f));
			}
			else
				this.gameObject.SetActive(false);
			this.Publish(new HideOutlineHintCmd(){target = this});
			this.isEnabled = false;
		}

		public override bool IsWorkAvailable()
		{
			return base.IsWorkAvailable() && !isTaskCompleted;
		}

		public override void OnUpdate ()
		{
			base.OnUpdate ();
			if (isLerpState)
			{
				// lerpTimeout drains at twice real time, so the default of 1 ends the flight after
				// 0.5 s, before the 1 s scale tween completes; the same value is the sprite's
				// alpha.
				lerpTimeout -= Time.deltaTime *2f;
				if (lerpTimeout < 0f)
				{
					this.gameObject.SetActive(false);
				}
				else
				{
					this.transform.position = Vector3.Lerp(this.transform.position, lerpTransform.position, Time.deltaTime *2f);
					sprite.color = new Color(1f, 1f, 1f, lerpTimeout);
				}
			}
		}
	}
}

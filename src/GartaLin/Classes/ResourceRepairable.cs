/*
 * Object repaired in stages: each child transform is one visual state, and level picks the single
 * child shown. Every finished task raises level, swaps the visible child and reloads config under
 * the key id__level. The base finish (score, achievements, goal event, path unlink) runs only once
 * no next state remains. KernelLoaded builds the state list before OnLevelInitialize, so SetState
 * needs it first.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using GartaLin.Services;
using UniRx;

namespace GartaLin.Classes
{
	public class ResourceRepairable : ResourceMapEntity
	{
		public bool shakeOnRepair;
		public int level;

		protected Transform[] stateTransforms;

		protected virtual bool IsHaveNextState ()
		{
			if (stateTransforms == null)
			{
				return false;
			}
			// With three children, levels 0 and 1 have a next state and level 2 is final; no
			// children means no next state.
			return this.level < stateTransforms.Length -1;
		}

		public override bool IsWorkAvailable()
		{
			return this.IsHaveNextState() && base.IsWorkAvailable();
		}

		public override void Awake()
		{
			base.Awake();
			deactivateOnFinished = false;
		}

		public override void KernelLoaded ()
		{
			base.KernelLoaded();
			this.InitializeStates();
			this.OnLevelInitialize();
		}

         

		public override void OnPathLoaded ()
		{
			base.OnPathLoaded();
			// An object already at its final level when the path loads runs the base finish at
			// once, without a tap.
			if (!this.IsHaveNextState())
			{
				base.OnTaskFinished();
				this.gameObject.SendMessage("DisableHighlighting", SendMessageOptions.DontRequireReceiver);
			}
		}

		public override void OnInputEnter ()
		{
			if (this.IsWorkAvailable() || (!this.isEnabled && this.eventOnDisabled))
			{
				base.OnInputEnter();
			}
		}

		public override void OnInputExit()
		{
			if (this.IsHaveNextState())
			{
				base.OnInputExit();
			}
		}

		public virtual void OnLevelInitialize()
		{
			this.SetState(this.level);
		}

		public virtual void SetState(int idx)
		{
			// Activates only the child at idx; an idx outside the range hides every child.
			for (int i = 0; i < stateTransforms.Length; i++)
			{
				stateTransforms[i].gameObject.SetActive(i == idx);
			}
		}

        protected override bool IsNeedShowHint()
        {
            return this.IsHaveNextState();
        }

		/// <summary>
		/// Jumps to idx and then runs the base finish directly, skipping LevelUp; the
		/// WithoutTaskCallback form stops before that finish.
		/// </summary>
		public void SendMessageSetState(int idx)
		{
			this.SendMessageSetStateWithoutTaskCallback(idx);
			base.OnTaskFinished();
		}

		public void SendMessageSetStateWithoutTaskCallback(int idx)
		{
			this.level = idx;
			this.SetState(idx);
			this.gameObject.SendMessage("DisableHighlighting", SendMessageOptions.DontRequireReceiver);
			this.OnLevelIncrease();
			this.ResetConfig();
			this.LoadConfig();
		}

		public virtual void InitializeStates()
		{
			var list = new List<Transform>();
			for (var i = 0; i < transform.childCount; i++)
			{
				var item = transform.GetChild(i);
				list.Add(item);
				list[i].gameObject.SetActive(false);
			}

			this.stateTransforms = list.ToArray();
		}

		public void ResetConfig()
		{
			_config = null;
		}

		public virtual void OnLevelIncrease()
		{
			this.SetState(level);
		}

		public virtual void LevelDown()
		{
			level --;
			this.OnLevelIncrease();
			ResetConfig();
			LoadConfig();
		}

		public virtual void LevelUp()
		{
			level ++;
			this.OnLevelIncrease();
			ResetConfig();
			LoadConfig();
		}

		public override void OnTaskFinished()
		{
			// LevelUp comes first, so the final-state test sees the new level.
			this.LevelUp();
			if (this.shakeOnRepair)
			{
				Camera.main.SendMessage("Shake", SendMessageOptions.DontRequireReceiver);
			}
			if (!this.IsHaveNextState())
			{
				base.OnTaskFinished();
				this.gameObject.SendMessage("DisableHighlighting", SendMessageOptions.DontRequireReceiver);
			}
			if (fsm != null)
				fsm.SendEvent("ON_KEY_ADDED");

			CheckInputEnter();
		}

		public override Resource[] GetRequire()
		{
			if (IsHaveNextState())
			{
				return base.GetRequire();
			}
			return new Resource[0];
		}

		public override void OnInputDown ()
		{
			if (IsHaveNextState())
			{
				base.OnInputDown ();
			}
			else
			{
				this.gameObject.SendMessage("HighlightSecondExit", SendMessageOptions.DontRequireReceiver);
			}
		}

		public override string GetConfigKey(int overrideLevel = -1)
		{
			// Example: an id of well at level 2 gives well__2; an overrideLevel of 0 or above
			// replaces the current level.
			return this.id + "__" + (overrideLevel < 0 ? level : overrideLevel);
		}
	}
}

namespace GartaLin.Classes
{
    using GartaLin;
    using GartaLin.Classes;
    using GartaLin.Classes.CharacterActions;
    using UnityEngine;

    /// <summary>
    /// Scripted character that plays a hit animation, damages the listed repairable targets, then
    /// walks to the exit and deactivates itself, closing the doors behind it.
    /// </summary>
    internal class CharacterBreakAndRun : CharacterEntity
    {
        public GameObject exitTarget;
        public GameObject[] targets;
        public GameObject[] doors;

        public override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Invoked from a queued task partway through the scripted sequence, not from an animation
        /// event.
        /// </summary>
        public void Hit()
        {
            {
                GartaLin.Services.PlayFXCmd cmd = new GartaLin.Services.PlayFXCmd();
                cmd.position = base.transform.position;
                cmd.fxName = "fx-barrier-big-hit";
                this.Publish(cmd);
                GartaLin.Services.SoundManager.GetInstance().PlaySound("explosion_3", false, -1f);
            }
            // Null entries are skipped; targets without a ResourceRepairable get no damage and no
            // fin effect.
            foreach (GameObject obj2 in this.targets)
            {
                if (obj2 != null)
                {
                    ResourceRepairable component = obj2.GetComponent<ResourceRepairable>();
                    if (component != null)
                    {
                        component.LevelDown();
                        GartaLin.Services.PlayFXCmd cmd1 = new GartaLin.Services.PlayFXCmd();
                        cmd1.position = component.GetFXPosition();
                        cmd1.fxName = "fx-barrier-big-fin";
                        this.Publish(cmd1);
                    }
                }
            }
            iTween.ShakePosition(Camera.main.gameObject, Vector3.one * 0.2f, 0.3f);
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            // Doors are snapped open with a zero-length crossfade so they are already open when
            // the level starts.
            foreach (GameObject obj2 in this.doors)
            {
                if (obj2 != null)
                {
                    obj2.GetComponent<Animator>().CrossFadeInFixedTime("Open", 0f);
                }
            }
            this.mover.LookAt(base.transform.position + Vector3.down);
            // Tasks run in push order: 1.3s idle, start action pose, 1s, hit, 0.3s, end pose, walk
            // out, then hide.
            this.brain.PushTask(new CharacterTaskTimeout(1.3f));
            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                base.GetComponent<Animator>().SetBool("action", true);
            }));
            this.brain.PushTask(new CharacterTaskTimeout(1f));
            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                this.Hit();
            }));
            this.brain.PushTask(new CharacterTaskTimeout(0.3f));
            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                base.GetComponent<Animator>().SetBool("action", false);
            }));
            // The doors must close before SetActive(false), because the delegate stops running
            // once the object is inactive.
            this.brain.PushTask(new CharacterTaskMoveTo(this.exitTarget, 0, true));
            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                foreach (GameObject obj2 in this.doors)
                {
                    if (obj2 != null)
                    {
                        obj2.GetComponent<Animator>().CrossFadeInFixedTime("Close", 0f);
                    }
                }
                base.gameObject.SetActive(false);
            }));
        }
    }
}

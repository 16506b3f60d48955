/*
 * Plays a scripted break-out once the kernel loads. The character opens the doors, faces down,
 * plays its action animation and strikes, then walks to the exit, closes the doors and disables
 * itself. The strike lowers each listed repairable target by one level. All timing comes from the
 * task chain pushed in KernelLoaded.
 */
namespace GartaLin.Classes
{
    using GartaLin;
    using GartaLin.Classes;
    using GartaLin.Classes.CharacterActions;
    using UnityEngine;

    internal class CharacterBreakAndRun : CharacterEntity
    {
        public GameObject exitTarget;
        public GameObject[] targets;
        public GameObject[] doors;

        public override void Awake()
        {
            base.Awake();
        }

        public void Hit()
        {
            {
                // The hit effect plays at the character's own position; each non-null target with
                // a ResourceRepairable then drops one level and gets its own finish effect, and
                // targets without that component are skipped.
                GartaLin.Services.PlayFXCmd cmd = new GartaLin.Services.PlayFXCmd();
                cmd.position = base.transform.position;
                cmd.fxName = "fx-barrier-big-hit";
                this.Publish(cmd);
                GartaLin.Services.SoundManager.GetInstance().PlaySound("explosion_3", false, -1f);
            }
            foreach (GameObject target in this.targets)
            {
                if (target != null)
                {
                    ResourceRepairable repairable = target.GetComponent<ResourceRepairable>();
                    if (repairable != null)
                    {
                        repairable.LevelDown();
                        GartaLin.Services.PlayFXCmd finCmd = new GartaLin.Services.PlayFXCmd();
                        finCmd.position = repairable.GetFXPosition();
                        finCmd.fxName = "fx-barrier-big-fin";
                        this.Publish(finCmd);
                    }
                }
            }
            // Shakes the main camera with an amplitude of 0.2 on each axis for 0.3 seconds.
            iTween.ShakePosition(Camera.main.gameObject, Vector3.one * 0.2f, 0.3f);
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            foreach (GameObject door in this.doors)
            {
                if (door != null)
                {
                    // A crossfade of 0 seconds switches each door to the Open state at once.
                    door.GetComponent<Animator>().CrossFadeInFixedTime("Open", 0f);
                }
            }
            this.mover.LookAt(base.transform.position + Vector3.down);
            // Tasks are pushed in this order: wait 1.3 s, start the action animation, wait 1 s,
            // Hit, wait 0.3 s, stop the animation, walk to exitTarget, then clean up; 1.3 + 1 =
            // 2.3 s of waits come before the strike.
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
            this.brain.PushTask(new CharacterTaskMoveTo(this.exitTarget, 0, true));
            // Closing the doors and deactivating share one task, pushed after the move to
            // exitTarget.
            this.brain.PushTask(new CharacterFunctionTask(delegate (CharacterEntity x) {
                foreach (GameObject door in this.doors)
                {
                    if (door != null)
                    {
                        door.GetComponent<Animator>().CrossFadeInFixedTime("Close", 0f);
                    }
                }
                base.gameObject.SetActive(false);
            }));
        }
    }
}

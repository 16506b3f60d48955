using System.Collections;
using GartaLin.Services;
using UniRx;

namespace GartaLin.Components
{
    /// <summary>
    /// A level's closing scene. When the level is won it runs RunSceneFinal instead of the workers'
    /// win walk, then ends the win sequence with HeroAnimationWinFinish.
    /// </summary>
    public class Cutscene : uFrame.Kernel.uFrameComponent
    {
        public override void KernelLoaded()
        {
            base.KernelLoaded();
            this.OnEvent<LevelGameWin>().Subscribe(x => StartCoroutine(RunScene()));
        }

        IEnumerator RunScene()
        {
            var scene = RunSceneFinal();
            while (scene.MoveNext())
            {
                yield return scene.Current;
            }
            Publish(new HeroAnimationWinFinish());
        }

        public virtual IEnumerator RunSceneFinal()
        {
            yield break;
        }
    }
}

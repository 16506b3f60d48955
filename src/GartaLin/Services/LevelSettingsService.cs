using System.Collections;
using System.Linq;
using UniRx;
using uFrame.Kernel;
using UnityEngine.SceneManagement;

namespace GartaLin.Services
{
    public class LevelSettingsServiceLoadedEvent
    {
    }

    public class LevelGameStart
    {
    }

    public class LevelGameWin
    {
    }

    public class HeroAnimationWinFinish
    {
    }

    /// <summary>
    /// Settings of the level being played, from the "levels" table: section level_N (goals,
    /// additional resources, starting stock) and maxlevel_N (highest level per building id), N
    /// being the number in the active scene's name, so "level_1" gives 1. They are read on use,
    /// so an entity loading its config on the same scene event finds them whichever runs first.
    /// </summary>
    public class LevelSettingsService : SystemServiceMonoBehavior
    {
        public int currentLevel
        {
            get
            {
                var digits = new string(SceneManager.GetActiveScene().name.Where(char.IsDigit).ToArray());
                return digits.Length > 0 ? int.Parse(digits) : 0;
            }
        }

        public IniSectionAccessor levelConfig
        {
            get { return ConfigDatabase.instance.GetSection("levels", "level_" + currentLevel); }
        }

        public IniSectionAccessor maxLevelConfig
        {
            get { return ConfigDatabase.instance.GetSection("levels", "maxlevel_" + currentLevel); }
        }

        public override void Setup()
        {
            base.Setup();
            this.OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Loaded && x.SceneRoot is GameScene).Subscribe(x =>
            {
                Publish(new LevelSettingsServiceLoadedEvent());
                StartCoroutine(StartLevel());
            });
        }

        /// <summary>
        /// The level begins one frame after its scene loaded, once every handler of the load
        /// (goals, buildings, workers) has run.
        /// </summary>
        IEnumerator StartLevel()
        {
            yield return null;
            Publish(new LevelGameStart());
        }
    }
}

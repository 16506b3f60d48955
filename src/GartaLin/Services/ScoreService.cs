/*
 * Adds up the level's score and stars from bus events between a level start and its win, then on
 * the win writes the better results into the current profile and saves it. LevelGameStart resets
 * both counts and the start time. PushScoreCmd and PushPointsEvent add to the score, and
 * ThrowStarsCmd adds to the stars. AchievementCounterEvent goes straight to the profile's counters
 * and never touches the level totals. Record keys are built per level and wrapped by the profile's
 * MODE_PREFIX before being written.
 */
using GartaLin.Classes;
using UniRx;
using uFrame.Kernel;
using UnityEngine;

namespace GartaLin.Services
{
    public class PushScoreCmd
    {
        public int score;
    }

    public class PushPointsEvent
    {
        public float points;
    }

    public class AchievementCounterEvent
    {
        public string ev;
        public int count = 1;
    }

    /// <summary>
    /// Adds up the level's score, time and stars, keeps the best of them in the current profile
    /// when the level is won, and counts achievement events into the profile.
    /// </summary>
    public class ScoreService : SystemServiceMonoBehavior
    {
        public int score;
        public int stars;
        /// <summary>
        /// Time.time at the last LevelGameStart. Before any start it is 0, so the time counts from
        /// the start of the game.
        /// </summary>
        private float startTime;

        public static string GetKeyBestTimeRecord(int level)
        {
            return "best_time_" + level;
        }

        public static string GetKeyBestStarsRecord(int level)
        {
            return "best_stars_" + level;
        }

        public static string GetKeyBestPointsRecord(int level)
        {
            return "best_points_" + level;
        }

        public override void Setup()
        {
            base.Setup();
            this.OnEvent<LevelGameStart>().Subscribe(x =>
            {
                score = 0;
                stars = 0;
                startTime = Time.time;
            });
            this.OnEvent<PushScoreCmd>().Subscribe(x => { score += x.score; });
            // The int cast truncates toward zero, e.g. 2.9 points adds 2 and -1.5 adds -1.
            this.OnEvent<PushPointsEvent>().Subscribe(x => { score += (int)x.points; });
            this.OnEvent<ThrowStarsCmd>().Subscribe(x => { stars += x.count; });
            this.OnEvent<AchievementCounterEvent>().Subscribe(x =>
            {
                UserProfileManager.GetInstance().GetCurrentProfile().IncreaseCounter(x.ev, x.count);
            });
            this.OnEvent<LevelGameWin>().Subscribe(x => SaveRecords());
        }

        /// <summary>
        /// More points and stars are better, a shorter time is better.
        /// </summary>
        private void SaveRecords()
        {
            var profile = UserProfileManager.GetInstance().GetCurrentProfile();
            int level = uFrameKernel.Container.Resolve<LevelSettingsService>().currentLevel;
            // Whole seconds, rounded, e.g. 41.6 seconds is stored as 42.
            int time = Mathf.RoundToInt(Time.time - startTime);

            // A level not yet passed takes this score even when it is lower than the stored one.
            if (!profile.IsLevelPassed(level) || score > profile.GetScore(level))
            {
                profile.storage[profile.MODE_PREFIX(GetKeyBestPointsRecord(level))] = score;
            }
            // A stored time of 0 counts as no record yet, so any time replaces it.
            if (profile.GetTime(level) == 0 || time < profile.GetTime(level))
            {
                profile.storage[profile.MODE_PREFIX(GetKeyBestTimeRecord(level))] = time;
            }
            if (stars > profile.GetStars(level))
            {
                profile.storage[profile.MODE_PREFIX(GetKeyBestStarsRecord(level))] = stars;
            }
            // Saved once, after all three records are checked.
            UserProfileManager.GetInstance().Save();
        }
    }
}

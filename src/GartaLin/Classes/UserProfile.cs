/*
 * Per-user save data kept in one Hashtable under string keys. Getters return 0, false, an empty
 * string or default(T) when a key is absent, and cast the stored object otherwise. Castle, world,
 * time, star and score keys go through MODE_PREFIX. Puzzle, achievement, gamemode, spell and
 * counter keys are stored raw, so a key must be read with the same prefixing it was written with.
 * Only UnlockWorld saves through UserProfileManager; the other setters change memory alone.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Linq;
using System.Security.Cryptography;

using UniRx;
using uFrame.Kernel;
using GartaLin.Interfaces;
using UnityEngine.UI;
using GartaLin.Utils;

#pragma warning disable 660,661

namespace GartaLin.Classes
{
    [Serializable]
    public class UserProfile
    {
        public bool selected = false;
        public string name;
        /// <summary>
        /// Values are boxed objects, and each getter unboxes to one exact type, so a key must
        /// always be written with the type its getter expects.
        /// </summary>
        public Hashtable storage = new Hashtable();

        public UserProfile(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Prepends the fixed text "NO_PREFIX", e.g. "castle_2" becomes "NO_PRO_PREFIXcastle_2".
        /// </summary>
        public string MODE_PREFIX(string key)
        {
            return "NO_PREFIX" + key;
        }
        public void SetMoveMapForward(bool flag)
        {
            storage["move_map_forward"] = flag;
        }

        public bool GetMoveMapForward()
        {
            return GetStorageBool("move_map_forward");
        }

        public bool IsCastlePartOpened(int part)
        {
            var key = MODE_PREFIX(string.Format("castle_{0}", part));
            // Only the key's presence counts; the stored value is ignored.
            return storage.ContainsKey(key);
        }

        public void SetCastlePartOpened(int part)
        {
            var key = MODE_PREFIX(string.Format("castle_{0}", part));
            storage[key] = true;
        }


        // quests helper functions.
        public int GetTime(int level)
        {
            var key = MODE_PREFIX(GartaLin.Services.ScoreService.GetKeyBestTimeRecord(level));
            if (storage.ContainsKey(key))
            {
                // Unboxing needs an int stored here; any other boxed type throws
                // InvalidCastException.
                return (int)storage[key];
            }
            return 0;
        }

        /// <summary>
        /// Always false.
        /// </summary>
        public bool IsNeedOpenCastle()
        {
            return false;
        }

        public void UnlockAchievement(string name)
        {
            storage["ac_" + name] = true;
        }

        public bool IsAchievementUnlocked(string name)
        {
            return storage.ContainsKey("ac_" + name);
        }

        public int GetStars(int level)
        {
            var key = MODE_PREFIX(GartaLin.Services.ScoreService.GetKeyBestStarsRecord(level));
            // A missing key yields default(int), 0 stars.
            return GetStorageObject<int>(key);
        }

        public int GetScore(int level)
        {
            var key = MODE_PREFIX(GartaLin.Services.ScoreService.GetKeyBestPointsRecord(level));
            if (storage.ContainsKey(key))
            {
                return (int)storage[key];
            }
            return 0;
        }

        public void SetPuzzleCollected(string partId)
        {
            storage["puzzle_" + partId] = true;
        }

        public bool IsLevelPassed(int level)
        {
            var key = MODE_PREFIX(GartaLin.Services.ScoreService.GetKeyBestPointsRecord(level));
            // Passed means a best-points key exists, even if the stored score is 0.
            return storage.ContainsKey(key);
        }

        public bool IsWorldUnlocked(int i)
        {
            // World 0 and any lower index count as unlocked without a key.
            if (i < 1)
                return true;

            return storage.ContainsKey(MODE_PREFIX("world_unlocked_" + i));
        }

        public eGameMode GetGameMode()
        {
            // A missing key gives 0, so the mode defaults to the enum member with value 0.
            return (eGameMode)GetStorageInt("gamemode");
        }

        public bool IsPuzzleCollected(string partId)
        {
            // Requires both the key and a stored true; a stored false reads as not collected.
            return storage.ContainsKey("puzzle_" + partId) && (bool)storage["puzzle_" + partId] == true;
        }

        public bool IsPuzzleCompleted(int puzzleNumber)
        {
            string key = "puzzle_completed_" + puzzleNumber;
            return storage.Contains(key) && (bool)storage[key];
        }

        public void SetPuzzleCompleted(int puzzleNumber)
        {
            string key = "puzzle_completed_" + puzzleNumber;
            storage[key] = true;
        }

        public void SetGameMode(eGameMode mode)
        {
            storage["gamemode"] = (int)mode;
        }

        public void UnlockWorld(int i)
        {
            storage[MODE_PREFIX("world_unlocked_" + i)] = true;
            // The only setter that saves the profile at once.
            UserProfileManager.GetInstance().Save();
        }

        public string GetDirectory()
        {
            // The folder is the save directory plus a hash of the profile name and a slash, so
            // renaming a profile changes its folder.
            return UserProfileManager.GetSaveDirectory() + UserProfileManager.GetHash(name) + "/";
        }

        public float GetStorageFloat(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (float)storage[key];
            }
            return 0f;
        }

        public int GetStorageInt(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (int)storage[key];
            }
            return 0;
        }

        public bool GetStorageBool(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (bool)storage[key];
            }
            return false;
        }
        //--------------------------------AchievementCounter--------//
        public int GetCounter(string ev)
        {
            int count = 0;
            var key = ev;
            if (storage.ContainsKey(key))
            {
                count = (int)storage[key];
            }
            return count;
        }

        public void IncreaseCounter(string ev, int count)
        {
            int cur = 0;
            var key = ev;
            if (storage.ContainsKey(key))
            {
                cur = (int)storage[key];
            }
            // A missing counter starts at 0, e.g. +3 then +2 stores 5; a negative count lowers it.
            storage[key] = cur + count;
        }
        //-------------------------------------------------------------//

        public string GetStorageString(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (string)storage[key];
            }
            return string.Empty;
        }

        public T GetStorageObject<T>(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (T)storage[key];
            }
            // Missing keys give default(T): null for reference types, zero or false for value
            // types.
            return default(T);
        }

        internal void SetSpellUsed(GartaLin.Services.eSpellType spellType)
        {
            // The key is the enum member's name, matching what IsAllSpellsUsed reads.
            storage[spellType.ToString()] = true;
        }

        internal bool IsAllSpellsUsed()
        {
            // True only when each of these six spells has been stored as true under its name.
            return GetStorageBool(GartaLin.Services.eSpellType.BAG_BONUS.ToString()) &&
                GetStorageBool(GartaLin.Services.eSpellType.BONUS_WORKER.ToString()) &&
                GetStorageBool(GartaLin.Services.eSpellType.FAST_RESOURCES_OUTPUT.ToString()) &&
                GetStorageBool(GartaLin.Services.eSpellType.FREEZE_TIME.ToString()) &&
                GetStorageBool(GartaLin.Services.eSpellType.INSTANT_RESTORE.ToString()) && GetStorageBool(GartaLin.Services.eSpellType.RUN_FAST.ToString());

        }

    }

}

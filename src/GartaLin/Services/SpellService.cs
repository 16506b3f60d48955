/*
 * Tracks each running spell by type with its seconds left and counts them down every frame.
 * StartSpell ignores a spell that is already running, so its time is not reset. Otherwise it reads
 * the duration, marks the spell used in the profile and publishes the start. Expiry goes through
 * StopSpell, so a spell ending on its own and one stopped by hand publish the same stop event.
 */
using System.Collections.Generic;
using System.Linq;
using GartaLin.Classes;
using uFrame.Kernel;
using UnityEngine;

namespace GartaLin.Services
{
    public enum eSpellType
    {
        RUN_FAST,
        WORK_FAST,
        BAG_BONUS,
        BONUS_WORKER,
        FAST_RESOURCES_OUTPUT,
        FREEZE_TIME,
        INSTANT_RESTORE
    }

    public class OnSpellStartedEvent
    {
        public eSpellType spellType;
    }

    public class OnSpellStoppedEvent
    {
        public eSpellType spellType;
    }

    /// <summary>
    /// Running spells with their time left. A spell lasts "spell.NAME.time" seconds of the global
    /// settings, e.g. spell.run_fast.time, and is marked used in the current profile.
    /// </summary>
    public class SpellService : SystemServiceMonoBehavior
    {
        private readonly Dictionary<eSpellType, float> _running = new Dictionary<eSpellType, float>();

        public bool IsSpellRunning(eSpellType spellType)
        {
            return _running.ContainsKey(spellType);
        }

        public void StartSpell(eSpellType spellType)
        {
            if (IsSpellRunning(spellType))
            {
                return;
            }
            // The key is built from the lower-cased enum name, e.g. FREEZE_TIME reads
            // spell.freeze_time.time, with 30 passed as the default.
            _running[spellType] = ConfigDatabase.instance.GetSection("globalsettings", "global").GetFloat("spell." + spellType.ToString().ToLower() + ".time", 30f);
            UserProfileManager.GetInstance().GetCurrentProfile().SetSpellUsed(spellType);
            Publish(new OnSpellStartedEvent { spellType = spellType });
        }

        public void StopSpell(eSpellType spellType)
        {
            // Remove returns false for a spell that is not running, so stopping twice publishes
            // only one stop event.
            if (_running.Remove(spellType))
            {
                Publish(new OnSpellStoppedEvent { spellType = spellType });
            }
        }

        public void Update()
        {
            // The keys are copied to an array first, because StopSpell removes entries while the
            // loop is running.
            foreach (var spellType in _running.Keys.ToArray())
            {
                _running[spellType] -= Time.deltaTime;
                // A spell stops in the frame it reaches zero or below, e.g. 0.01 left with a
                // deltaTime of 0.016 gives -0.006 and stops it.
                if (_running[spellType] <= 0f)
                {
                    StopSpell(spellType);
                }
            }
        }
    }
}

/*
 * Base pooled particle effect that caches its particle systems, with their emission modules and
 * renderers, in parallel arrays at Awake. The same index in each array refers to the same system.
 * Being fetched from the pool restarts every system and can shake the camera. Being released stops
 * them and clears owner and stopFlag, so the next fetch starts with no owner.
 */
using UnityEngine;
using uFrame.Kernel;
using GartaLin.Services;
using Object = UnityEngine.Object;

namespace GartaLin.Classes
{
    public class FXEntity : MapEntity
    {
        public bool shakeCamera;

        [HideInInspector]
        public Entity owner;

        [HideInInspector]
        public bool stopFlag;

        [HideInInspector]
        public ParticleSystem[] pSystems = new ParticleSystem[] { };

        /// <summary>
        /// Same length and order as pSystems; EmissionModule writes through to its system, so
        /// setting enabled on these cached values takes effect.
        /// </summary>
        ParticleSystem.EmissionModule[] emissionModules;

        ParticleSystemRenderer[] renderers;

        public string debug = string.Empty;

        public override void Awake()
        {
            base.Awake();

            isNeedAutoalign = false;

            // Includes systems on child objects as well as this one.
            pSystems = GetComponentsInChildren<ParticleSystem>();
            emissionModules = new ParticleSystem.EmissionModule[pSystems.Length];
            renderers = new ParticleSystemRenderer[pSystems.Length];

            for (int i = 0; i < pSystems.Length; i++)
            {
                emissionModules[i] = pSystems[i].emission;
                renderers[i] = pSystems[i].GetComponent<ParticleSystemRenderer>();
            }
        }

        /// <summary>
        /// Counts as playing while any system still has live particles and its renderer is enabled,
        /// so it stays true after emission stops until the last particles die.
        /// </summary>
        public virtual bool IsPlaying()
        {
            for (int i = 0; i < pSystems.Length; i++)
            {
                if (pSystems[i].particleCount > 0 && renderers[i].enabled)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads only the first system's module; false when there are no systems.
        /// </summary>
        public virtual bool IsEmissionEnabled()
        {
            if (emissionModules.Length > 0)
            {
                return emissionModules[0].enabled;
            }

            return false;
        }

        public virtual void StartEmission()
        {
            for (int i = 0; i < emissionModules.Length; i++)
            {
                emissionModules[i].enabled = true;
            }
        }

        public virtual void StopEmission()
        {
            for (int i = 0; i < emissionModules.Length; i++)
            {
                emissionModules[i].enabled = false;
            }
        }

        public override void OnPoolFetch()
        {
            base.OnPoolFetch();

            for (int i = 0; i < pSystems.Length; i++)
            {
                // Stopping before playing restarts each system and its children from the beginning
                // when it is reused.
                pSystems[i].Stop(true);
                pSystems[i].Play(true);
            }

            if (shakeCamera)
            {
                Camera.main.SendMessage("Shake", SendMessageOptions.DontRequireReceiver);
            }
        }

        public override void OnPoolRelease()
        {
            base.OnPoolRelease();

            for (int i = 0; i < pSystems.Length; i++)
            {
                pSystems[i].Stop(true);
            }

            stopFlag = false;
            owner = null;
        }

        public void Clear()
        {
            foreach (var system in pSystems)
            {
                system.Clear(true);
            }
        }
    }

}

/*
 * Plays pooled particle effects on request and returns each one to the pool once it has finished.
 * Setup registers every prefab in originals with the pool, then routes PlayFXCmd to Play and
 * StopFxCmd to ForceStopByOwner. Play runs _Play as a coroutine on this behaviour. That coroutine
 * fetches an instance by name, starts its emission and keeps it in currentList until it stops
 * playing. ForceStopByOwner only raises stopFlag on matching instances, and each running coroutine
 * notices the flag on its next frame and stops emission itself.
 */
using System;
using System.Collections.Generic;
using GartaLin.Classes;
using UnityEngine;
using GartaLin.Classes.Goals;
using System.Collections;
using UniRx;
using uFrame.IOC;
using uFrame.Kernel;
using GartaLin.Components;
using GartaLin.Interfaces;

namespace GartaLin.Services
{
    public class PlayFXCmd
    {
        public Vector3 position;
        public float timeout;
        public string fxName;
        public Entity owner;
    }

    public class StopFxCmd
    {
        public Entity owner;
    }
    public class FXService : SystemServiceMonoBehavior
    {
        public FXEntity[] originals;

        [Inject]
        public PoolService poolService;
        /// <summary>
        /// Instances currently driven by a _Play coroutine; ForceStopByOwner searches it by owner.
        /// </summary>
        List<FXEntity> currentList = new List<FXEntity>();
        public override void Setup()
        {
            base.Setup();
            for (int i = 0; i < originals.Length; i++)
            {
                poolService.Register(originals[i], 1);

            }
            this.OnEvent<PlayFXCmd>().Subscribe(x =>
            {
                Play(x.fxName, x.position, x.timeout, x.owner);

            });

            this.OnEvent<StopFxCmd>().Subscribe(x =>
            {
                ForceStopByOwner(x.owner);

            });
        }

        public void Play(string fxName, Vector3 position, float timeout = -1, Entity owner = null)
        {
            StartCoroutine(_Play(fxName, position, timeout, owner));
        }
        public void ForceStopByOwner(Entity owner)
        {
            for (int i = 0; i < currentList.Count; i++)
            {
                // Owners are compared with ==, so passing null matches effects that were played
                // without an owner.
                if (currentList[i].owner == owner) currentList[i].stopFlag = true;
            }

            
        }

        public IEnumerator _Play(string fxName, Vector3 position, float timeout, Entity owner)
        {
            FXEntity entity = poolService.Fetch(fxName) as FXEntity;
            entity.owner = owner;
            entity.transform.position = position;
            entity.StartEmission();
            currentList.Add(entity);
            // A positive timeout counts down by frame time, so 2 seconds lasts about 120 frames at
            // 60 fps; a raised stopFlag ends it early.
            if (timeout > 0)
            {
                while (timeout > 0 && !entity.stopFlag)
                {
                    timeout -= Time.deltaTime;
                    yield return null;

                }
                entity.StopEmission();
            }
            else
            {
                // Without a timeout the emission is left running, and the effect gets 0.2 seconds
                // before the IsPlaying loop below starts checking it.
                yield return new WaitForSeconds(0.2f);

            }
            float warnTime = 0;
            while (entity.IsPlaying())
            {
                if (entity.stopFlag)
                {

                    entity.StopEmission();
                }
                warnTime += Time.deltaTime;
                // After 60 seconds in this loop the instance is released even if it is still
                // playing.
                if (warnTime > 60)
                {
                    Debug.Log("Force stop: " + fxName);
                    break;

                }
                yield return null;

            }
            currentList.Remove(entity);
            poolService.Release(entity);
        }

    }
   


}

/*
 * Plays the "fx-bubble-burst" effect at a completed task's target with a chance of PercentChance
 * in 100. Random.Range(0, 100) yields 0 to 99, so 50 fires on 50 of those values, 0 never fires
 * and 100 always does.
 */
using System;
using UnityEngine;

using UniRx;
using uFrame.Kernel;
using GartaLin.Interfaces;
using UnityEngine.UI;
using GartaLin.Utils;
using GartaLin.Services;

namespace GartaLin.Classes
{
    public class UnderwaterBubbleGenerator : Entity
    {
        public int PercentChance = 50;

        public override void OnSceneLoaded()
        {
            base.OnSceneLoaded();

            this.OnEvent<EventTaskCompleted>().Subscribe(x =>
            {
                if (UnityEngine.Random.Range(0, 100) < PercentChance)
                {
                    Publish(new PlayFXCmd() { fxName = "fx-bubble-burst", position = x.target.GetPosition() });
                }
            });
        }
    }
}

/*
 * Cutscene whose final step does nothing but wait delay seconds, five by default.
 */
using System.Collections;
using System.Collections.Generic;
using GartaLin.Components;
using UnityEngine;

namespace GartaLin.Cutscenes
{
    public class CutsceneDelay : Cutscene
    {
        public float delay = 5.0f;
        void Awake()
        {

        }


        public override IEnumerator RunSceneFinal()
        {
            yield return new WaitForSeconds(delay);
        }
    }
}

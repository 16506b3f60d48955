/*
 * Darkness covering part of the map that can fade out or back in. Hide stops particle emission,
 * turns off the collider and sets the target alpha to 0, and Show reverses all three. Update eases
 * the sprite alpha toward the target each frame, so the look changes gradually while the collider
 * switches at once.
 */
using GartaLin.Classes.CharacterActions;
using GartaLin.Services;
using UniRx;
using uFrame.Kernel;
using UnityEngine;

namespace GartaLin.Classes
{
    public class DarknessEntity : MapEntity
    {
        public bool enableAutoAlign;
        private float targetAlpha = 1, currentAlpha = 1;
        private ParticleSystem.EmissionModule[] emissionModules;
        private ParticleSystem[] particleSystems;
        private SpriteRenderer sprite;
        private Collider2D collider;


        public override void Awake()
        {
            base.Awake();
            particleSystems = GetComponentsInChildren<ParticleSystem>();
            emissionModules = new ParticleSystem.EmissionModule[particleSystems.Length];
            // Emission modules are Unity's struct handles to their particle systems, so setting
            // enabled on the stored copies still turns emission on or off.
            for (var i = 0; i < particleSystems.Length; i++) emissionModules[i] = particleSystems[i].emission;
            
            sprite = GetComponentInChildren<SpriteRenderer>();
            collider = GetComponent<Collider2D>();
            
            // Passes the inspector flag on to the inherited auto-align setting.
            isNeedAutoalign = enableAutoAlign;
            var pos = transform.position;
            // Sets the depth to z -1000 whatever the scene placement.
            pos.z = -1000;
            transform.position = pos;
        }
        public void Hide() {
            for (var i = 0; i < emissionModules.Length; i++)
            {
                emissionModules[i].enabled = false;
            }

            targetAlpha = 0;
            collider.enabled = false;
        }
        public void Show() {
            for (var i = 0; i < emissionModules.Length; i++)
            {
                emissionModules[i].enabled = true;
            }

            targetAlpha = 1;
            collider.enabled = true;
        }

        public override void Update() {
            base.Update();
            // Updates the sprite only while the alpha has not reached its target.
            if (targetAlpha != currentAlpha) {
                // Moves a fraction deltaTime*5 of the gap each frame: at 60 fps that is about 8%,
                // so a fade from 1 toward 0 goes 1, 0.917, 0.840 and so on.
                currentAlpha = Mathf.Lerp (currentAlpha, targetAlpha, Time.deltaTime * 5);
                sprite.color = new Color (1, 1, 1, currentAlpha);
            }
        }

    }
}

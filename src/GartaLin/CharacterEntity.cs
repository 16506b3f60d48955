/*
 * Gives a map character a Mover component and a Brain, ticks the brain from OnUpdate and forwards
 * animator events to it, so subclasses drive behaviour by pushing tasks onto the brain. The speed
 * getters are virtual, so subclasses can change what the character reports for movement, animation
 * and interaction.
 */
namespace GartaLin
{
    using GartaLin;
    using GartaLin.Interfaces;
    using UnityEngine;

    public class CharacterEntity : MapEntity, IMoveableCharacter
    {
        public Mover mover;
        public Brain brain;
        public float defaultSpeed = 1f;
        public float animationSpeed = 1f;

        public override void Awake()
        {
            base.Awake();
            // Reuses a Mover already on the object and adds one only when none is found, so Awake
            // does not attach a second mover.
            this.mover = base.gameObject.GetComponent<Mover>();
            if (this.mover == null)
            {
                this.mover = base.gameObject.AddComponent<Mover>();
            }
            this.brain = new Brain(this);
        }

        public virtual Task GetCurrentTask()
        {
            return null;
        }

        public Vector3 GetHintPosition()
        {
            SpriteRenderer renderer = base.GetComponent<SpriteRenderer>();
            if (renderer != null)
            {
                // Sprite bounds are in the sprite's local units, so the hint sits at the sprite's
                // top edge above the pivot; a sprite whose bounds top is 1.5 puts the hint 1.5
                // units above the position.
                return ((Vector3.up * renderer.sprite.bounds.max.y) + base.transform.position);
            }
            return (base.transform.position + Vector3.up);
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            this.brain.Update();
        }

        public virtual float GetCurrentSpeed()
        {
            return this.defaultSpeed;
        }

        public virtual float GetAnimatorSpeed()
        {
            return animationSpeed;
        }

        public virtual float GetInteractionSpeed()
        {
            return 1f;
        }

        public override void OnAnimatorEvent(string ev)
        {
            base.OnAnimatorEvent(ev);
            this.brain.SendEvent(ev);
        }
    }
}

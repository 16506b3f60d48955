/*
 * Gives a ResourceMapEntity the same mover and brain wiring as CharacterEntity: it ensures a
 * Mover, builds a NonCharacterBrain from the game object, ticks it each update and forwards
 * animator events to it.
 */
namespace GartaLin.Classes
{
    using GartaLin;
    using UnityEngine;
    using GartaLin.Interfaces;

    public class CharacterMapEntity : ResourceMapEntity, IMoveableCharacter
    {
        public float defaultSpeed = 1f;
        public Mover mover;
        public NonCharacterBrain brain;

        public override void Awake()
        {
            base.Awake();
            this.mover = base.gameObject.GetComponent<Mover>();
            if (this.mover == null)
            {
                this.mover = base.gameObject.AddComponent<Mover>();
            }
            // Built from the game object, where CharacterEntity's Brain is built from the
            // component itself.
            this.brain = new NonCharacterBrain(base.gameObject);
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
            // Fixed at 1, whereas CharacterEntity reads its animator speed from a field.
            return 1f;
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

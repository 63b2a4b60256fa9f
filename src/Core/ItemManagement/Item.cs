/*
 * Base component for items in the world and in inventories. The id ties an instance to its
 * ItemManifest entry and is the only value OnSerialize saves. Entering a trigger records the
 * collider until it leaves, and HandleUse turns that recorded contact into a target for the
 * character's weapon attack. Interact hands the item to the player's inventory while pickable is
 * set.
 */
using System;
using Newtonsoft.Json.Linq;
using Regret.Core.Controller;
using Regret.Core.Data;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace Regret.Core.ItemManagement
{
    [RequireComponent(typeof(Rigidbody))]
    public class Item : MonoBehaviour, IInteractable
    {
        public uint id;
        [TextArea] public string label;
        [TextArea] public string description;
        public Vector3 positionOffset;
        public Vector3 rotationOffset;
        public AnimationClip attackActionOverride;
        protected Collider other;
        public delegate void ItemUpdateHandler(Item item);
        public delegate void TriggerHandler(Collider other);

        public event ItemUpdateHandler ItemUpdateEvent;
        public event TriggerHandler OnTriggerEnterEvent;

        public string InteractLabel => label;

        public virtual PlayerController InteractingController { get; set; }

        public virtual JObject OnSerialize()
        {
            return new JObject
            {
                { "id", id }
            };
        }

        public virtual Item OnDeserialize(JObject serialized)
        {
            // Returns the manifest's own entry for the id, not a new instance.
            return ItemManifest.instance.Get((uint)serialized["id"]);
        }

        public void OnTriggerEnter(Collider other)
        {
            this.other = other;
        }

        public void OnTriggerExit(Collider other)
        {
            if (this.other == other)
                this.other = null;
        }

        protected string ResolveTarget(CharacterData data)
        {
            Debug.Log(other);
            // Each call consumes the recorded collider, whether or not it names a valid target, so
            // one contact serves at most one use.
            if (other)
            {
                string target = other.gameObject.name;
                other = null;
                // Targets are looked up by GameObject name, the same string CharacterFactory.Build
                // gives a spawned character.
                var tgt = CharacterData.Find(target);
                if (tgt && tgt != data)
                {
                    return target;
                }
            }

            return null;
        }

        public virtual void HandleUse(CharacterData characterData)
        {
            if (ResolveTarget(characterData) is { } target)
            {
                characterData.ResolveTarget(target);
                characterData.WeaponAttack();
            }
        }

        public void OverrideClip(Animator animator)
        {
            // Without an override clip the animator keeps its current controller.
            if (!attackActionOverride)
                return;
            var aoc = new AnimatorOverrideController(animator.runtimeAnimatorController);
            aoc["Sword And Shield Slash"] = attackActionOverride;
            animator.runtimeAnimatorController = null;
            animator.runtimeAnimatorController = aoc;
        }

        public bool pickable = true;

        public void Interact(PlayerController controller)
        {
            if (pickable)
                controller.inventory.GetItem(this);
        }
    }
}

/*
 * Drives a character's movement, jumping, attacking and held items by combining a Rigidbody, an
 * Animator and the Inventory and CharacterData components. Start caches these components and
 * subscribes to inventory events, so picked-up, held and dropped items change parent, layer and
 * physics mode. It also forwards every CharacterData update and attack event to the held weapon,
 * tagged with the matching Talisman.CallTime. Subclasses set the protected input fields;
 * FixedUpdate turns them into ground checks, jump force and smoothed animator input, and Update
 * advances the attack timer. On death the ragdoll under root takes over from the main collider and
 * rigidbody.
 */
using System.Data;
using Regret.Core.Data;
using Regret.Core.EffectManagement;
using Regret.Core.ItemManagement;
using Regret.Core.SkillManagement;
using Regret.Internal.Item;
using UnityEngine;
using UnityEngine.UI;
using Talisman = Regret.Core.EffectManagement.Talisman;

namespace Regret.Core.Controller
{
    [RequireComponent(typeof(Inventory))]
    [RequireComponent(typeof(CharacterData))]
    public class BasicController : MonoBehaviour, IInteractable
    {
        protected Animator m_Animator;
        protected Rigidbody m_Rigidbody;


        /// <summary>
        /// mv is the raw movement input written by subclasses; mvc is the smoothed copy sent to the
        /// animator each physics step.
        /// </summary>
        protected Vector2 mv;
        protected Vector2 mvc;


        protected bool sprint;
        protected bool jump;
        protected bool interact;
        protected bool attack;


        public float jumpPower = 4f;
        public float groundedCheckDistance = 0.1f;
        /// <summary>
        /// Distance from the transform down to the ground hit below it, or the 10000 sentinel when
        /// the downward ray hits nothing; CalcGroundDistance sets it each physics step.
        /// </summary>
        protected float groundDistance;
        /// <summary>
        /// Seconds of consecutive physics steps with no ground below before the character is
        /// killed.
        /// </summary>
        public float fallToDeathTime = 5f;


        /// <summary>
        /// Yaw gap toward the camera, written by PlayerController.UpdateRotation and read in its
        /// Update.
        /// </summary>
        protected float turnDelta;


        public string controllerName;


        [HideInInspector]
        public Inventory inventory;
        [HideInInspector]
        public CharacterData characterData;
        [HideInInspector]
        public AttackPoseManager attackPoseManager;


        public Transform handSlot;


        /// <summary>
        /// Root of the ragdoll hierarchy, whose child colliders and rigidbodies are switched on
        /// only in OnDead.
        /// </summary>
        public GameObject root;


        /// <summary>
        /// Returns null when no object has that name or the object has no BasicController.
        /// </summary>
        public static BasicController Find(string repr)
        {
            return GameObject.Find(repr)?.GetComponent<BasicController>();
        }


        protected virtual void Start()
        {
            m_Animator = GetComponent<Animator>();
            m_Rigidbody = GetComponent<Rigidbody>();
            inventory = GetComponent<Inventory>();
            characterData = GetComponent<CharacterData>();
            attackPoseManager = GetComponent<AttackPoseManager>();

            // These three handlers are removed again in OnDestroy.
            inventory.ChangeHandItemEvent += OnRebindItem;
            inventory.GetItemEvent += OnGetItem;
            inventory.DropItemEvent += OnDropItem;

            // Each handler reads the hand item at the moment the event fires, so swapping weapons
            // changes which one reacts; non-weapon items are ignored.
            characterData.OnBeforeBeingAttackedEvent += (t, b) =>
            {
                if (inventory.HandItem is Weapon w)
                    w.UpdateData(t, b, Talisman.CallTime.BeforeBeingAttacked);
            };

            characterData.OnAfterBeingAttackedEvent += (t, b) =>
            {
                if (inventory.HandItem is Weapon w)
                    w.UpdateData(t, b, Talisman.CallTime.AfterBeingAttacked);
            };

            characterData.OnBeforeAttackEvent += (t, b) =>
            {
                if (inventory.HandItem is Weapon w)
                    w.UpdateData(t, b, Talisman.CallTime.BeforeAttack);
            };

            characterData.OnAfterAttackEvent += (t, b) =>
            {
                if (inventory.HandItem is Weapon w)
                    w.UpdateData(t, b, Talisman.CallTime.AfterAttack);
            };

            characterData.OnUpdateEvent += (t, b) =>
            {
                if (inventory.HandItem is Weapon w)
                    w.UpdateData(t, b, Talisman.CallTime.Normal);
            };

            characterData.OnDeadEvent += OnDead;

            // The ragdoll starts inert, with colliders off and bodies kinematic, so only the main
            // collider and rigidbody act until OnDead reverses this.
            foreach (var i in root.GetComponentsInChildren<Collider>())
                i.enabled = false;
            foreach (var i in root.GetComponentsInChildren<Rigidbody>())
                i.isKinematic = true;
        }


        /// <summary>
        /// Drops every inventory item, then hands the body to physics: the animator stops, ragdoll
        /// colliders and bodies come alive, and the main collider and rigidbody are switched off so
        /// only the ragdoll moves.
        /// </summary>
        void OnDead()
        {
            foreach (var i in inventory)
                inventory.DropItem(i);

            m_Animator.enabled = false;
            foreach (var i in root.GetComponentsInChildren<Collider>())
                i.enabled = true;
            foreach (var i in root.GetComponentsInChildren<Rigidbody>())
                i.isKinematic = false;

            GetComponent<Collider>().enabled = false;
            m_Rigidbody.isKinematic = true;
        }


        /// <summary>
        /// Turns a dropped item back into a free physics object on layer 0. Its offsets are applied
        /// while it is still parented, and SetParent(null) keeps that world pose when it is
        /// detached.
        /// </summary>
        void OnDropItem(Item item)
        {
            var obj = item.gameObject;
            obj.layer = 0;
            obj.GetComponent<Rigidbody>().isKinematic = false;
            obj.GetComponent<Collider>().isTrigger = false;

            obj.transform.localPosition = item.positionOffset;
            obj.transform.localRotation = Quaternion.Euler(item.rotationOffset);

            obj.transform.SetParent(null);
        }


        /// <summary>
        /// Picked-up items go on layer 8, the same layer the ground raycast in CalcGroundDistance
        /// masks out, and are parented under handSlot.
        /// </summary>
        void OnGetItem(Item item)
        {
            item.gameObject.layer = 8;
            item.transform.SetParent(handSlot);
        }

        /// <summary>
        /// The previous hand item goes back to layer 8. The new one becomes layer 0, kinematic and
        /// a trigger, posed at its offsets relative to its parent. With no new item, only the old
        /// one is relayered.
        /// </summary>
        void OnRebindItem(Item oldItem, Item newItem)
        {
            if (oldItem)
            {
                oldItem.gameObject.layer = 8;
            }

            if (!newItem)
                return;

            var obj = newItem.gameObject;
            obj.layer = 0;
            obj.GetComponent<Rigidbody>().isKinematic = true;
            obj.GetComponent<Collider>().isTrigger = true;

            obj.transform.localPosition = newItem.positionOffset;
            obj.transform.localRotation = Quaternion.Euler(newItem.rotationOffset);
        }


        protected virtual void Update()
        {
            HandleAttack();
        }


        protected virtual void OnDestroy()
        {
            inventory.ChangeHandItemEvent -= OnRebindItem;
            inventory.GetItemEvent -= OnGetItem;
            inventory.DropItemEvent -= OnDropItem;
        }


        protected virtual void FixedUpdate()
        {
            CalcGroundDistance();
            HandleJump();

            // Closes 10% of the gap to the target each step, and the target is doubled while
            // sprinting. For example, going from 0 toward (0,1) while sprinting aims at (0,2), so
            // y becomes 0.2, then 0.38, then 0.542.
            mvc = Vector2.Lerp(mvc, mv * (sprint ? 2 : 1), 0.1f);
            m_Animator.SetFloat("InX", mvc.x);
            m_Animator.SetFloat("InY", mvc.y);
        }


        /// <summary>
        /// Root motion sets only horizontal velocity and keeps the rigidbody's vertical speed.
        /// While groundDistance is above groundedCheckDistance, velocity is left alone, so gravity
        /// and jump force act unchanged.
        /// </summary>
        protected virtual void OnAnimatorMove()
        {
            var velocity = m_Rigidbody.velocity;
            if (groundDistance > groundedCheckDistance)
                return;

            velocity.x = m_Animator.velocity.x;
            velocity.z = m_Animator.velocity.z;
            m_Rigidbody.velocity = velocity;

            // Past 0.1 of attack time, the animator's root rotation sets facing; SetRotation stops
            // steering at that same threshold.
            if (m_Animator.GetFloat("attackTime") > 0.1)
                transform.rotation = m_Animator.rootRotation;
        }


        public string InteractLabel => controllerName;

        /// <summary>
        /// TalkableNPCController overrides this auto-property with its own backing field.
        /// </summary>
        public virtual PlayerController InteractingController { get; set; }

        /// <summary>
        /// Casts downward up to 10000 units, ignoring layer 8 and triggers; the distance keeps the
        /// 10000 sentinel when nothing is hit.
        /// </summary>
        void CalcGroundDistance()
        {
            // Once dead, groundDistance and fallTime stay at their last values.
            if (characterData.isDead)
                return;

            var ray = new Ray(transform.position, Vector3.down);
            float distance = 10000;
            if (Physics.Raycast(ray, out var info, 10000, ~(1 << 8), QueryTriggerInteraction.Ignore))
                distance = Vector3.Distance(transform.position, info.point);

            // Each miss adds fixedDeltaTime to fallTime and any hit resets it. With
            // fallToDeathTime 5 and a 0.02 step, the character dies after just over 250
            // consecutive misses.
            if (distance == 10000)
                fallTime += Time.fixedDeltaTime;
            else
                fallTime = 0f;

            if (fallTime > fallToDeathTime)
                characterData.Kill();

            // The assignment inside the call also stores the distance for OnAnimatorMove and jump
            // checks.
            m_Animator.SetFloat("GroundDistance", groundDistance = distance);
        }


        /// <summary>
        /// While jump is set, adds upward acceleration of 100 each physics step until vertical
        /// speed reaches jumpPower, then clears the flag so the push ends.
        /// </summary>
        void HandleJump()
        {

            if (jump && m_Rigidbody.velocity.y < jumpPower)
            {
                m_Rigidbody.AddForce(Vector3.up * 100, ForceMode.Acceleration);
            }
            else jump = false;

            // The animator gets the raw vertical speed every step, whether or not a jump is under
            // way.
            m_Animator.SetFloat("Jump", m_Rigidbody.velocity.y);
        }


        /// <summary>
        /// Seconds of consecutive no-ground steps, counted by CalcGroundDistance.
        /// </summary>
        float fallTime = 0f;


        /// <summary>
        /// The animator's attackTime float is the attack timer. On the first held frame (timer at
        /// or below epsilon), the pose manager and the held item swap in their clips. The timer
        /// then grows by deltaTime each frame, and releasing attack resets it to 0.
        /// </summary>
        void HandleAttack()
        {
            if (attack)
            {
                if (m_Animator.GetFloat("attackTime") <= float.Epsilon)
                {
                    attackPoseManager.OverrideClip(m_Animator);
                    inventory.HandItem?.OverrideClip(m_Animator);
                }

                m_Animator.SetFloat("attackTime", m_Animator.GetFloat("attackTime") + Time.deltaTime);
                // HandleUse is called on every frame that attack stays set, not only once.
                inventory.HandItem?.HandleUse(characterData);
            }
            else if (m_Animator.GetFloat("attackTime") > 0)
                m_Animator.SetFloat("attackTime", 0);
        }


        /// <summary>
        /// Turns 30% of the way toward the target on each call, but only while attackTime is below
        /// 0.1, so a running attack leaves facing to the animator.
        /// </summary>
        protected void SetRotation(Quaternion rotation)
        {
            if (m_Animator.GetFloat("attackTime") < 0.1)
                transform.rotation = Quaternion.Lerp(transform.rotation, rotation, 0.3f);
        }


        /// <summary>
        /// The base version only logs; TalkableNPCController overrides it.
        /// </summary>
        public virtual void Interact(PlayerController controller)
        {
            Debug.Log("Try interact with " + controllerName);
        }
    }
}

/*
 * Turns Input System callbacks into BasicController's input fields, inspects and interacts with
 * whatever lies at screen centre, and manages the cursor. mouseHigherControl counts open UI panels
 * (inventory and store). While it is non-zero the cursor is shown and free and attacks are
 * refused; at zero the cursor is hidden and locked. Each physics step records the camera's yaw
 * offset, and Update uses it to turn the body toward the camera unless look-around is held.
 */
using Cinemachine;
using Regret.Core.EffectManagement;
using Regret.Core.ItemManagement;
using Regret.Core.Store;
using Regret.Internal.Item;
using Regret.Internal.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Regret.Core.Controller
{
    [RequireComponent(typeof(Inventory))]
    public class PlayerController : BasicController
    {
        public float inspectionRange;
        public GameObject inspectionPanel;
        public Text inspectionLabel;


        public GameObject inventoryUI;
        public StoreUI storeUI;


        public bool lookAround;


        StoreAsset visitingStore;
        public int mouseHigherControl;
        /// <summary>
        /// The setter keeps mouseHigherControl balanced: clearing a store releases one count,
        /// setting one takes one, and replacing a store with another leaves the count unchanged.
        /// </summary>
        StoreAsset VisitingStore
        {
            get => visitingStore;
            set
            {
                if (visitingStore)
                    mouseHigherControl--;

                if (value)
                    mouseHigherControl++;

                visitingStore = value;
            }
        }


        protected override void Start()
        {
            base.Start();

            // Needs an object tagged Main Observer with a CinemachineFreeLook, which is set to
            // follow and look at this player.
            var vcam = GameObject.FindGameObjectWithTag("Main Observer").GetComponent<CinemachineFreeLook>();
            vcam.Follow = vcam.LookAt = this.transform;

            // CharacterData.Respawn builds a new character before raising this event, and this
            // player object is then destroyed.
            characterData.OnRespawnEvent += () =>
            {
                Destroy(this.gameObject);
            };
        }


        protected override void Update()
        {
            base.Update();

            // turnDelta comes from the latest FixedUpdate, so each frame closes 30% of the
            // remaining yaw gap to the camera.
            if (!lookAround)
                SetRotation(transform.rotation * Quaternion.Euler(0f, turnDelta, 0f));

            Cursor.visible = mouseHigherControl != 0;
            Cursor.lockState = mouseHigherControl != 0 ? CursorLockMode.None : CursorLockMode.Locked;
        }


        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            HandleInspection();
            UpdateRotation();
        }


        public void OnMove(InputAction.CallbackContext context)
        {
            mv = context.ReadValue<Vector2>();
        }


        public void OnJump(InputAction.CallbackContext context)
        {
            // A press only counts while grounded; releasing sets jump false, which ends the push
            // in HandleJump.
            jump = context.ReadValue<float>() > 0 && groundDistance < groundedCheckDistance;
        }


        public void OnSprint(InputAction.CallbackContext context)
        {
            sprint = context.ReadValue<float>() > 0;
        }


        public void OnLook(InputAction.CallbackContext context)
        {

        }


        public void OnPick(InputAction.CallbackContext context)
        {
            // interact stays true while the button is held, so HandleInspection calls Interact on
            // every physics step until release.
            interact = context.ReadValue<float>() > 0;
        }


        public void OnAttack(InputAction.CallbackContext context)
        {
            // Attacks are refused while any UI panel holds the cursor.
            attack = context.ReadValue<float>() > 0 && mouseHigherControl == 0;
        }


        public void OnInventory(InputAction.CallbackContext context)
        {
            // Acts on press only, toggling the panel and adjusting the cursor counter to match.
            if (context.ReadValue<float>() > 0)
            {
                if (inventoryUI.activeSelf)
                {
                    inventoryUI.SetActive(false);
                    mouseHigherControl--;
                }
                else
                {
                    inventoryUI.SetActive(true);
                    mouseHigherControl++;
                }
            }
        }


        public void OnLookAround(InputAction.CallbackContext context)
        {
            lookAround = context.ReadValue<float>() > 0;
        }


        public void OnAttackPose(InputAction.CallbackContext context)
        {
            // Pose keys send 1-based values, rounded and shifted to a 0-based index; a value of 3
            // selects pose 2, and 0 (key release) is ignored.
            int next = Mathf.RoundToInt(context.ReadValue<float>());
            if (next > 0)
            {
                attackPoseManager.UsingPose = next - 1;
            }
        }


        /// <summary>
        /// Casts from screen centre up to inspectionRange. The panel shows only when the first hit
        /// carries an IInteractable, whose label is displayed.
        /// </summary>
        void HandleInspection()
        {
            var show = false;
            var ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f, 10));
            if (Physics.Raycast(ray, out var info, inspectionRange))
            {
                if (info.transform.GetComponent<IInteractable>() is IInteractable interactable)
                {
                    show = true;

                    inspectionLabel.text = interactable.InteractLabel;

                    if (interact)
                        interactable.Interact(this);
                }
            }

            inspectionPanel.SetActive(show);
        }


        void UpdateRotation()
        {
            // Difference of raw Euler yaws: camera 350° and body 10° gives 340°, the same rotation
            // as turning 20° the other way.
            turnDelta = Camera.main.transform.rotation.eulerAngles.y - transform.rotation.eulerAngles.y;
        }


        /// <summary>
        /// The VisitingStore setter takes one cursor count before the store panel opens with this
        /// store.
        /// </summary>
        public void VisitStore(StoreAsset store)
        {
            VisitingStore = store;
            storeUI.gameObject.SetActive(true);
            storeUI.store = VisitingStore;
        }


        public void CloseStore()
        {
            VisitingStore = null;
            storeUI.gameObject.SetActive(false);
        }


        /// <summary>
        /// An IMGUI button that kills this character on click.
        /// </summary>
        private void OnGUI()
        {
            if (GUILayout.Button("自杀"))
            {
                characterData.Kill();
            }
        }
    }
}

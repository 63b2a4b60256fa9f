/*
 * Mirrors the inventory on screen each frame: one toggle per list item, made from template under
 * root on demand, and a fixed toggle for the hand item. The toggle selected through the
 * EventSystem is turned on, and the one that is on shows its label and description and receives
 * the drop or equip request. The input callbacks set the request flags, and the end of every
 * Update clears them, so each request applies during a single frame.
 */
using System.Collections.Generic;
using Regret.Core.ItemManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Regret.Internal.UI
{
    public class InventoryUI : MonoBehaviour
    {
        public Inventory inventory;
        public GameObject template;
        public Transform root;
        public List<InventoryToggle> items;
        public InventoryToggle handItem;
        public ToggleGroup group;
        public Text label;
        public Text desription;
        public bool equip;
        public bool drop;

        private void Start()
        {
            items = new List<InventoryToggle>();
        }

        private void OnEnable()
        {
            // Starts selection on the hand item toggle each time the screen is enabled.
            EventSystem.current.SetSelectedGameObject(handItem.gameObject);
        }

        private void Update()
        {
            Debug.Log(EventSystem.current.currentSelectedGameObject);
            label.text = null;
            desription.text = null;
            // Runs to the larger of the two counts so that surplus toggles from a longer earlier
            // list get hidden and missing ones get created.
            for (var i = 0; i < Mathf.Max(items.Count, inventory.items.Count); i++)
            {
                if (inventory.items.Count <= i)
                {
                    items[i].gameObject.SetActive(false);
                    continue;
                }

                if (items.Count <= i)
                {
                    items.Add(Instantiate(template, root).GetComponent<InventoryToggle>());
                    group.RegisterToggle(items[^1]);
                }

                InventoryToggle toggle = items[i];
                toggle.gameObject.SetActive(true);
                toggle.label.text = null;
                if (EventSystem.current.currentSelectedGameObject == toggle.gameObject)
                {
                    toggle.isOn = true;
                }

                if (i < inventory.items.Count)
                {
                    toggle.label.text = inventory.items[i].label;
                    if (toggle.isOn)
                    {
                        label.text = inventory.items[i].label;
                        desription.text = inventory.items[i].description;
                        // DropItem only queues list items for removal until Inventory.LateUpdate,
                        // so indices in this loop stay valid after a drop.
                        if (drop)
                            inventory.DropItem(i);
                        if (equip)
                            inventory.PutInHand(i);
                    }
                }
            }

            handItem.label.text = null;
            if (inventory.HandItem)
            {
                handItem.label.text = inventory.HandItem.label;
            }

            if (EventSystem.current.currentSelectedGameObject == handItem.gameObject)
            {
                handItem.isOn = true;
            }

            // Equip is not applied here; the hand item can only be dropped.
            if (inventory.HandItem && handItem.isOn)
            {
                label.text = inventory.HandItem.label;
                desription.text = inventory.HandItem.description;
                if (drop)
                    inventory.DropItem(inventory.HandItem);
            }

            equip = false;
            drop = false;
        }

        public void OnEquip()
        {
            equip = true;
        }

        /// <summary>
        /// Sets the flag from the action's float value, so a callback with value 0 clears a request
        /// not yet handled.
        /// </summary>
        public void OnEquip(InputAction.CallbackContext context)
        {
            equip = context.ReadValue<float>() > 0;
        }

        public void OnDrop()
        {
            drop = true;
        }

        public void OnDrop(InputAction.CallbackContext context)
        {
            drop = context.ReadValue<float>() > 0;
        }
    }
}

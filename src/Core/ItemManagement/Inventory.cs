/*
 * Holds carried items as a list plus one separate hand item, and enumerates the list first and the
 * hand item last. Removing a list item only queues it; LateUpdate applies the queue, so the list
 * keeps its order and indices during a frame's Update calls. Start wires the get and drop events
 * to toggle an item's pickable flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Regret.Core.ItemManagement
{
    public class Inventory : MonoBehaviour, IEnumerable<Item>
    {
        public List<Item> items;
        public delegate void InventoryEventHandler(Item item);
        public delegate void InventoryChangeEventHandler(Item oldItem, Item newItem);
        public event InventoryEventHandler GetItemEvent;
        public event InventoryEventHandler DropItemEvent;
        public event InventoryChangeEventHandler ChangeHandItemEvent;
        public event Item.ItemUpdateHandler ItemUpdateEvent;
        private bool isEnumerating = false;
        private Queue<Item> deleted;
        private Item handItem;
        public Item HandItem
        {
            get => handItem;
            set
            {
                var oldItem = this.handItem;
                this.handItem = value;
                ChangeHandItemEvent?.Invoke(oldItem, value);
            }
        }

        public Item this[int index] {
            get
            {
                // Counts through the enumeration, so index items.Count returns the hand item and
                // anything past it returns null, while the setter writes only to the list.
                int i = 0;
                foreach (var item in this)
                {
                    if (index == i)
                    {
                        return item;
                    }
                    i++;
                }
                return null;
            }
            set => items[index] = value;
        }

        // Start is called before the first frame update
        void Start()
        {
            // Keeps a held item from being picked up again through Item.Interact until it is
            // dropped.
            GetItemEvent += (Item i) =>
            {
                i.pickable = false;
            };

            DropItemEvent += (Item i) =>
            {
                i.pickable = true;
            };
            // Created here, so removals need Start to have run.
            deleted = new Queue<Item>();
        }

        public void GetItem(uint id)
        {
            Item item = ItemManifest.instance.Get(id);
            // Unknown ids add nothing.
            if (!item)
            {
                return;
            }

            // Adds a fresh copy of the manifest prefab rather than the manifest entry itself.
            item = GameObject.Instantiate(item.gameObject).GetComponent<Item>();
            GetItem(item);
        }

        public void GetItem(Item item)
        {
            items.Add(item);
            GetItemEvent?.Invoke(item);
        }

        public void DropItem(Item item)
        {
            // The hand item goes through the HandItem setter at once instead of the removal queue.
            if (item == HandItem)
            {
                HandItem = null;
                DropItemEvent?.Invoke(item);
                return;
            }
            if (Remove(item))
            {
                DropItemEvent?.Invoke(item);
            }
        }

        public void DropItem(int index)
        {
            DropItem(items[index]);
        }

        public void PutInHand(int index)
        {
            PutInHand(items[index]);
        }

        public void PutInHand(Item item)
        {
            // Only items in the list can be taken in hand, and their removal here is immediate.
            // With items [A, B, C] and hand H, PutInHand(0) leaves items [B, C, H] and passes A to
            // the HandItem setter.
            if (items.Remove(item))
            {
                if (HandItem)
                {
                    items.Add(HandItem);
                }
                HandItem = item;
            }
        }

        public IEnumerator<Item> GetEnumerator()
        {
            foreach (var item in items)
            {
                yield return item;
            }

            if (handItem)
            {
                yield return handItem;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var item in items)
            {
                yield return item;
            }

            if (handItem)
            {
                yield return handItem;
            }
        }

        public bool Remove(Item item)
        {
            if (items.Contains(item))
            {
                _Remove(item);
                return true;
            }
            if (HandItem == item)
            {
                HandItem = null;
                return true;
            }
            return false;
        }

        private void _Remove(Item item)
        {
            deleted.Enqueue(item);
            return;
        }

        private void LateUpdate()
        {
            // Applied after all Update calls of the frame.
            while (deleted.Count > 0)
            {
                items.Remove(deleted.Dequeue());
            }
        }
    }
}

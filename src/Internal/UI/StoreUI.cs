/*
 * Lists the store's current sales as toggles, built from template under root on demand and hidden
 * when surplus, and shows the label, description, remaining count and price of the toggle that is
 * on. OnBuy sets a buy request, which goes to the store for that entry and is then cleared. After
 * the loop the store drops sold-out entries, so the list shrinks only between frames' loops, never
 * inside one.
 */
using System.Collections.Generic;
using Regret.Core.Controller;
using Regret.Core.ItemManagement;
using Regret.Core.Store;
using Regret.Internal.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Regret.Internal.UI
{
    public class StoreUI : MonoBehaviour
    {
        public StoreAsset store;
        public PlayerController controller;
        public GameObject template;
        public Transform root;
        public List<InventoryToggle> items;
        public ToggleGroup group;
        public Text label;
        public Text desription;
        public Text count;
        public Text price;
        public bool buy;

        private void Start()
        {
            items = new List<InventoryToggle>();
        }

        private void Update()
        {
            label.text = null;
            desription.text = null;
            count.text = null;
            price.text = null;
            // With no store set the detail texts stay empty and the toggles are left as they were.
            if (!store)
            {
                return;
            }

            for (var i = 0; i < Mathf.Max(items.Count, store.sales.Count); i++)
            {
                if (store.sales.Count <= i)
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
                if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == toggle.gameObject)
                {
                    toggle.isOn = true;
                }

                if (i < store.sales.Count)
                {
                    toggle.label.text = store.sales[i].item.label;
                    if (toggle.isOn)
                    {
                        label.text = store.sales[i].item.label;
                        desription.text = store.sales[i].item.description;
                        count.text = "剩余可购买:" + store.sales[i].count;
                        price.text = "价格:" + store.sales[i].price;
                        if (buy)
                            store.Sell(i, controller);
                    }
                }
            }

            buy = false;

            // Run after the loop because removing entries shifts indices; the next frame rebuilds
            // toggles for the shorter list.
            store.CheckState();
        }

        public void OnBuy()
        {
            buy = true;
        }
    }
}

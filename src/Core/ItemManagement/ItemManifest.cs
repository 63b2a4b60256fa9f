/*
 * Item catalogue asset loaded from Resources by the name "Item Manifest"; Get returns the first
 * item with the id, or null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Regret.Core.ItemManagement
{
    [CreateAssetMenu(menuName = "Item Manifest")]
    public class ItemManifest : ScriptableObject
    {
        public static ItemManifest instance => Resources.Load<ItemManifest>("Item Manifest");

        public List<Item> items;

        public Item Get(uint id)
        {
            return items.Find((Item i) => i.id == id);
        }
    }
}

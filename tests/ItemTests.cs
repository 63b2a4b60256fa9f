/*
 * Checks items through the player's commands and the Inventory API: what the inspection panel
 * names at the screen centre within range, picking an item up once, the inventory screen's
 * listing, selection, equip and drop, and the inventory's ordering, hand slot, indexer and delayed
 * drop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Regret.Core.Controller;
using Regret.Core.ItemManagement;
using Regret.Internal.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ItemTests : Play
    {
        [Fact]
        public void Inspection_shows_what_the_screen_centre_meets_within_range()
        {
            var player = Of<PlayerController>("Player");
            Run("look 180 58", "wait 5");
            Assert.True(player.inspectionPanel.activeSelf);
            Assert.Equal("Sword", player.inspectionLabel.text);
            Run("look 0 -45");
            Assert.False(player.inspectionPanel.activeSelf);
            // This angle meets the charm, which lies beyond the default range; raising the range
            // to 10 brings it into view.
            Run("look 180 18");
            Assert.False(player.inspectionPanel.activeSelf);
            player.inspectionRange = 10;
            Run("wait 2");
            Assert.Equal("Fury Charm", player.inspectionLabel.text);

            // Debug.Log writes to standard error in these stubs, so a StringWriter takes its place
            // to capture the interaction message, and finally restores it so a failure leaves
            // later tests logging normally.
            var log = new StringWriter();
            var standardError = Console.Error;
            Console.SetError(log);
            try
            {
                Run("look 0 0", "OnPick 1", "OnPick 0");
            }
            finally
            {
                Console.SetError(standardError);
            }
            Assert.Equal("Enemy", player.inspectionLabel.text);
            Assert.Contains("Try interact with Enemy", log.ToString());
        }

        [Fact]
        public void Picking_an_item_puts_it_under_the_hand_once()
        {
            var player = Of<PlayerController>("Player");
            var sword = Of<Item>("Sword");
            // The pick is held over three waits, yet the sword is stored only once.
            Run("look 180 58", "wait 5", "OnPick 1", "wait 3", "OnPick 0");
            Assert.Equal(new[] { sword }, player.inventory.items);
            // A stored item sits under the hand slot on layer 8; the held one is on layer 0, as
            // the screen test shows.
            Assert.Equal(8, sword.gameObject.layer);
            Assert.Same(player.handSlot, sword.transform.parent);
            Assert.False(sword.pickable);
        }

        [Fact]
        public void The_inventory_screen_lists_selects_equips_and_drops()
        {
            var inventory = Of<Inventory>("Player");
            var screen = Of<PlayerController>("Player").inventoryUI.GetComponent<InventoryUI>();
            inventory.GetItem(1);
            inventory.GetItem(2);
            var (sword, herb) = (inventory.items[0], inventory.items[1]);
            Run("OnInventory 1");
            Assert.True(screen.gameObject.activeSelf);
            Assert.True(Cursor.visible);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.Equal(new[] { "Sword", "Herb" }, screen.items.Select(t => t.label.text));

            Run("select 2");
            Assert.Equal(("Herb", "It smells of rain."), (screen.label.text, screen.desription.text));
            Run("OnEquip");
            Assert.Same(herb, inventory.HandItem);
            Assert.Equal("Herb", screen.handItem.label.text);
            Assert.True(herb.GetComponent<Rigidbody>().isKinematic);
            Assert.True(herb.GetComponent<Collider>().isTrigger);
            Assert.Equal(0, herb.gameObject.layer);

            Run("select 1", "OnEquip");
            Assert.Same(sword, inventory.HandItem);
            Assert.Equal(new[] { herb }, inventory.items);
            Assert.Equal(8, herb.gameObject.layer);
            // An equipped item sits at its own positionOffset under the hand, to three decimals.
            Assert.Equal(0, Vector3.Distance(sword.positionOffset, sword.transform.localPosition), 3);

            Run("select hand", "OnDrop");
            Assert.Null(inventory.HandItem);
            Assert.Null(sword.transform.parent);
            Assert.True(sword.pickable);
            Assert.False(sword.GetComponent<Rigidbody>().isKinematic);
            Run("select 1", "OnDrop");
            Assert.Empty(inventory.items);

            Run("OnInventory 1");
            Assert.False(screen.gameObject.activeSelf);
            Assert.False(Cursor.visible);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void Inventory_rules()
        {
            var inventory = Of<Inventory>("Player");
            inventory.GetItem(2);
            // An unknown id such as 99 adds nothing, and each item got is a fresh object, not the
            // manifest's own.
            inventory.GetItem(99);
            Assert.Equal(2u, Assert.Single(inventory.items).id);
            Assert.NotSame(ItemManifest.instance.Get(2), inventory.items[0]);

            inventory.GetItem(4);
            inventory.PutInHand(1);
            inventory.GetItem(1);
            inventory.GetItem(3);
            // Before the swap items are [a, b, c] with hand held; PutInHand(0) moves a to the hand
            // and appends the old hand item, giving [b, c, hand], while enumeration lists stored
            // items then the hand item, so index 3 is a and 4 is past the end.
            var (a, b, c, hand) = (inventory.items[0], inventory.items[1], inventory.items[2], inventory.HandItem);
            inventory.PutInHand(0);
            Assert.Equal(new[] { b, c, hand }, inventory.items);
            Assert.Same(a, inventory.HandItem);
            Assert.Equal(new[] { b, c, hand, a }, inventory.ToArray());
            Assert.Same(a, inventory[3]);
            Assert.Null(inventory[4]);

            // Dropping a stored item makes it pickable at once but removes it from the list only
            // after the frame; dropping the hand item clears the hand and unparents it at once.
            inventory.DropItem(b);
            Assert.Contains(b, inventory.items);
            Assert.True(b.pickable);
            Game.Frame();
            Assert.DoesNotContain(b, inventory.items);
            inventory.DropItem(a);
            Assert.Null(inventory.HandItem);
            Assert.Null(a.transform.parent);

            // With no controller listening, the hand item is still kept.
            var bare = new GameObject().AddComponent<Inventory>();
            bare.items = new List<Item> { c };
            bare.PutInHand(c);
            Assert.Same(c, bare.HandItem);
        }
    }
}

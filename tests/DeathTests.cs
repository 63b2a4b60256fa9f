/*
 * Checks the health bar and the course of a death: a dying character saved by an OnDyingEvent
 * listener, else dropping its items, going limp and being replaced about ten seconds on, and the
 * player's suicide button leading to a reborn player whom the camera follows and input drives.
 */
using System.Data;
using System.Linq;
using Cinemachine;
using Example;
using Regret.Core.Controller;
using Regret.Core.Data;
using Regret.Core.ItemManagement;
using Regret.Internal.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class DeathTests : Play
    {
        [Fact]
        public void The_health_bar_starts_at_the_health_and_follows_it()
        {
            // Single throws unless the player has exactly one slider, the health bar.
            var bar = GameObject.Find("Player").GetComponentsInChildren<Slider>().Single();
            Assert.Equal((100f, 100f), (bar.value, bar.maxValue));
            var enemy = Of<CharacterData>("Enemy");
            enemy.persistentData.Rows[0]["Attack"] = 50f;
            enemy.ResolveTarget("Player");
            enemy.WeaponAttack();
            Assert.True(Until(() => Health("Player") < 100));
            Game.Frame();
            Assert.Equal(Health("Player"), bar.value);
            Assert.Equal(100f, bar.maxValue);
        }

        [Fact]
        public void A_dying_character_may_be_saved_else_it_drops_its_items_falls_limp_and_comes_back()
        {
            var enemy = Of<CharacterData>("Enemy");
            var inventory = Of<Inventory>("Enemy");
            inventory.GetItem(2);
            inventory.GetItem(1);
            inventory.PutInHand(1);
            var (herb, sword) = (inventory.items[0], inventory.HandItem);
            // Setting Health back to 1 from a dying listener is what keeps the enemy alive through
            // the first Kill.
            void Save(DataTable data, DataTable builtin) => data.Rows[0]["Health"] = 1f;
            enemy.OnDyingEvent += Save;
            enemy.Kill();
            Assert.True(Until(() => Health(enemy) == 1));
            Assert.False(enemy.isDead);

            enemy.OnDyingEvent -= Save;
            enemy.Kill();
            Assert.True(Until(() => enemy.isDead));
            // Dropped items leave the list only after a frame ends, as Inventory_rules also shows.
            Game.Frame();
            Assert.Empty(inventory.items);
            Assert.Null(inventory.HandItem);
            Assert.All(new[] { herb, sword }, i => Assert.True(i.transform.parent == null && i.pickable));
            var root = Of<BasicController>("Enemy").root;
            // Limp: colliders and rigidbodies under the root become physical, while the
            // character's own collider is disabled, its rigidbody made kinematic and its animator
            // disabled.
            Assert.All(root.GetComponentsInChildren<Collider>(), c => Assert.True(c.enabled));
            Assert.All(root.GetComponentsInChildren<Rigidbody>(), b => Assert.False(b.isKinematic));
            Assert.False(enemy.GetComponent<Collider>().enabled);
            Assert.True(enemy.GetComponent<Rigidbody>().isKinematic);
            Assert.False(enemy.GetComponent<Animator>().enabled);
            Assert.Null(CharacterData.Find("Enemy"));

            // Ten seconds at the stub's 0.02 s a frame is 500 frames; the wait of 490 and the 20
            // allowed after it fall on either side of it.
            Run("wait 490");
            Assert.Equal("Enemy", enemy.name);
            Assert.True(Until(() => enemy.name == "Enemy[Dead]", 20));
            Assert.False(Of<CharacterData>("Enemy").isDead);
        }

        [Fact]
        public void The_suicide_button_kills_the_player_who_comes_back_ten_seconds_later()
        {
            var player = Of<PlayerController>("Player");
            var deathInfo = player.GetComponentsInChildren<StatusUI>().Single().deathInfo;
            Run("click 自杀");
            Assert.True(Until(() => deathInfo.activeSelf));
            Run("wait 490");
            Assert.True(player);
            Assert.True(Until(() => !player, 20));
            Game.Frame();

            var reborn = Of<PlayerController>("Player");
            // The camera rig's Follow must move to the new player's transform.
            Assert.Same(reborn.transform, Of<CinemachineFreeLook>("Main Observer").Follow);
            Run("OnMove 0 1", "wait 30", "OnInventory 1");
            Assert.True(Float("InY") > 0.9f);
            Assert.True(reborn.inventoryUI.activeSelf);
        }
    }
}

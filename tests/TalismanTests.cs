/*
 * Exercises talismans slotted in weapons. The tests check how the interfered talisman is chosen
 * from the slots, which usages and call times let a talisman change a frame's data, what happens
 * when there is no target to reach, and how enemy-targeted talismans act in a real attack.
 * Game.Effect builds each talisman from an id, a usage, a call time, a target and name-expression
 * pairs. Several tests register extra talismans in TalismanManifest so the weapon can find them.
 */
using System;
using System.Data;
using System.Linq;
using Example;
using Regret.Core.Data;
using Regret.Core.EffectManagement;
using Regret.Core.ItemManagement;
using Regret.Internal.Item;
using Regret.Utility;
using UnityEngine;
using Xunit;
using static Regret.Core.EffectManagement.Talisman.CallTime;
using static Regret.Core.EffectManagement.Talisman.EffectiveTarget;
using static Regret.Core.EffectManagement.Talisman.Usage;
using Talisman = Regret.Core.EffectManagement.Talisman;
using TalismanItem = Regret.Internal.Item.Talisman;

namespace Tests
{
    public class TalismanTests : Play
    {
        /// <summary>
        /// Wraps each talisman in a new talisman item on its own GameObject and puts that item in a
        /// slot, keeping argument order and default angles.
        /// </summary>
        static Weapon.Slot[] Slots(params Talisman[] talismans) => talismans.Select(t =>
        {
            var item = new GameObject().AddComponent<TalismanItem>();
            item.talisman = t;
            return new Weapon.Slot { talisman = item };
        }).ToArray();

        [Fact]
        public void The_interfered_talisman_is_keyed_by_the_slots_in_order()
        {
            var sword = (Weapon)ItemManifest.instance.Get(1);
            // After talisman 672 is added and the manifest sword's slots are reversed, the key
            // moves from 232 to 672, so the key depends on slot order.
            Assert.Equal(232u, sword.InterferedTalisman.id);
            TalismanManifest.instance.talismans.Add(Game.Effect(672, null, Passive, Normal, Self, null, null, ("Energy", "Energy")));
            Array.Reverse(sword.slots);
            Assert.Equal(672u, sword.InterferedTalisman.id);
        }

        [Fact]
        public void Talismans_apply_by_usage_and_call_time_and_poison_ones_never()
        {
            var slotted = Game.Effect(10, null, Passive, BeforeAttack, Self, null, null, ("Energy", "Energy + 1"));
            // The key of one slot holding talisman 10 at angle 0 is 10 * 31 % 1000.
            var interfered = Game.Effect(310, null, Initiative, Normal, Self, null, null, ("Defense", "Defense + 1"));
            TalismanManifest.instance.talismans.Add(interfered);
            var weapon = new GameObject().AddComponent<Weapon>();
            (weapon.attack, weapon.slots) = (20, Slots(slotted));
            var player = Of<CharacterData>("Player");

            (float attack, float energy, float defense) Pass(Talisman.Usage usage, string condition = null)
            {
                (slotted.usage, slotted.conditionExpression) = (usage, condition);
                // Each pass copies the player's frame data (Attack 10, Energy 100, Defense 10),
                // then runs the weapon at every call time in enum order.
                var data = player.frameData.Copy();
                foreach (Talisman.CallTime time in Enum.GetValues(typeof(Talisman.CallTime)))
                    weapon.UpdateData(data, player.builtinData, time);
                return ((float)data.Rows[0]["Attack"], (float)data.Rows[0]["Energy"], (float)data.Rows[0]["Defense"]);
            }

            // An initiative talisman fires at each of the five call times: Energy 100 + 5 = 105
            // and, from the interfered talisman, Defense 10 + 5 = 15, while Attack is 10 plus the
            // weapon's 20.
            Assert.Equal((30f, 105f, 15f), Pass(Initiative));
            // A passive talisman fires once, at its BeforeAttack time.
            Assert.Equal(101f, Pass(Passive).energy);
            // The condition is read against Attack 30, so "> 20" holds and "> 30" does not.
            Assert.Equal(101f, Pass(Conditional, "Attack > 20").energy);
            Assert.Equal(100f, Pass(Conditional, "Attack > 30").energy);
            Assert.Equal(100f, Pass(Poison).energy);
            // Once the interfered talisman is poison, it stops adding Defense even while the
            // slotted one is passive.
            interfered.usage = Poison;
            Assert.Equal(10f, Pass(Passive).defense);

            // An empty cell merged in leaves the target's value.
            var data = player.frameData.Copy();
            var empty = new DataTable("TEMP");
            empty.Columns.Add("Energy", typeof(float));
            // The added row's Energy cell is DBNull, which MergeRow leaves out.
            empty.Rows.Add();
            data.MergeRow(empty, 0);
            Assert.Equal(100f, (float)data.Rows[0]["Energy"]);
        }

        [Fact]
        public void Talismans_with_no_target_to_reach_do_nothing_and_stop_no_other()
        {
            var weapon = new GameObject().AddComponent<Weapon>();
            weapon.slots = Slots(
                Game.Effect(20, null, Initiative, Normal, Enemies, null, null, ("Health", "0")),
                Game.Effect(21, null, Passive, AfterAttack, Allies, null, null, ("Health", "0")),
                Game.Effect(22, null, Passive, AfterAttack, Enemies, null, null, ("Health", "0")),
                Game.Effect(23, null, Passive, AfterAttack, Self, null, null, ("Energy", "Energy + 1")));
            var player = Of<CharacterData>("Player");
            var data = player.frameData.Copy();
            // The Normal pass runs before any target is set, and the AfterAttack pass runs after
            // the target resolves from "Nobody". The expected Health of 100 and Energy of 101 mean
            // the three Health-zeroing talismans reached no one and the self talisman still
            // applied.
            weapon.UpdateData(data, player.builtinData, Normal);
            player.ResolveTarget("Nobody");
            weapon.UpdateData(data, player.builtinData, AfterAttack);
            Assert.Equal((100f, 101f), ((float)data.Rows[0]["Health"], (float)data.Rows[0]["Energy"]));
        }

        [Fact]
        public void Enemy_talismans_reach_the_target_when_attacking_and_the_attacker_when_attacked()
        {
            Equip().slots = Slots(
                Game.Effect(10, null, Passive, AfterAttack, Enemies, null, ("Cut", "Attack * 0.5"), ("Health", "Health - Cut")),
                Game.Effect(11, null, Passive, BeforeBeingAttacked, Enemies, null, ("Thorn", "Defense * 0.3"), ("Health", "Health - Thorn")),
                Game.Effect(12, null, Passive, AfterBeingAttacked, Self, null, null, ("Health", "Health + 50")));
            var enemy = Of<CharacterData>("Enemy");
            // Defense this high leaves the plain hit at 1, so Health goes from 100 to 100 - (15 +
            // 1) = 84, with Cut = 30 * 0.5 = 15.
            enemy.persistentData.Rows[0]["Defense"] = 1000f;
            Run("wait 2", "OnAttack 1");
            Assert.True(Until(() => Health(enemy) < 100));
            // Cut comes from the player's Attack (10 and the sword's 20), beside the least damage of 1.
            Assert.Equal(84, Health(enemy), 3);

            Run("OnAttack 0");
            // Now the enemy attacks the player, which fires the player's BeforeBeingAttacked thorn
            // on the enemy and its AfterBeingAttacked heal on the player.
            enemy.ResolveTarget("Player");
            enemy.WeaponAttack();
            Assert.True(Until(() => Health(enemy) < 84));
            // Thorn comes from the player's Defense of 10; the player's own talisman heals it.
            Assert.Equal(81, Health(enemy), 3);
            // Starting from 100, the heal of 50 and a hit of at most 1 leave the player between
            // 149 and 150.
            Assert.InRange(Health("Player"), 149, 150);
        }
    }
}

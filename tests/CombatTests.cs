/*
 * Drives the player by commands and checks attacks: the clip the override controller plays for the
 * slash state after picking a pose or equipping a sword, that a sword hits a touched enemy once
 * per contact with damage in the expected range, and that damage under the defense still removes
 * one point.
 */
using System.Linq;
using Regret.Core.Data;
using Regret.Core.SkillManagement;
using Regret.Internal.Item;
using Regret.Internal.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CombatTests : Play
    {
        /// <summary>
        /// Reads the clip put in place of "Sword And Shield Slash"; the cast throws if the
        /// animator's controller is not an override controller.
        /// </summary>
        static string Playing(Animator animator) => ((AnimatorOverrideController)animator.runtimeAnimatorController)["Sword And Shield Slash"].name;

        [Fact]
        public void The_chosen_attack_pose_is_shown_and_played_on_an_attacks_first_frame()
        {
            Run("OnAttackPose 2");
            var toggles = GameObject.Find("Player").GetComponentsInChildren<AttackPoseToggle>();
            Assert.Equal(new[] { "Slash", "Thrust", "Spin" }, toggles.Select(t => t.label.text));
            Assert.Equal(new[] { false, true, false }, toggles.Select(t => t.isOn));
            Run("OnAttackPose 4");
            // There is no fourth pose toggle, so index 1 from the earlier choice stays in use.
            Assert.Equal(1, Of<AttackPoseManager>("Player").UsingPose);

            var animator = Of<Animator>("Player");
            Run("OnAttack 1");
            Assert.Equal("Thrust", Playing(animator));
            Equip();
            Run("OnAttack 0", "OnAttack 1");
            // With the sword equipped, its swing clip takes the slot instead of the chosen pose.
            Assert.Equal("Sword Swing", Playing(animator));
        }

        [Fact]
        public void The_sword_hits_what_it_touches_once_per_contact()
        {
            Equip().slots = new Weapon.Slot[0];
            Run("wait 2", "OnAttack 1");
            Assert.True(Until(() => Health("Enemy") < 100));
            var once = Health("Enemy");
            // Damage is (10 + the sword's 20) * RAND, taken over the Defense of 10.
            Assert.InRange(once, 77 - 0.01f, 83 + 0.01f);
            Run("wait 20");
            Assert.Equal(once, Health("Enemy"));

            Run("OnAttack 0", "look 90 0", "wait 30", "look 0 0", "wait 30", "OnAttack 1");
            Assert.True(Until(() => Health("Enemy") < once));
            var twice = Health("Enemy");

            Run("OnAttack 0", "look 90 0", "wait 30", "OnAttack 1", "wait 20");
            Run("OnAttack 0", "look 0 0", "wait 30", "OnInventory 1", "OnAttack 1", "wait 20");
            Assert.Equal(twice, Health("Enemy"));
            Assert.Equal(0, Of<Animator>("Player").GetFloat("attackTime"));
        }

        [Fact]
        public void Damage_under_the_defense_takes_one()
        {
            Of<CharacterData>("Enemy").persistentData.Rows[0]["Defense"] = 1000f;
            Equip().slots = new Weapon.Slot[0];
            Run("wait 2", "OnAttack 1");
            Assert.True(Until(() => Health("Enemy") < 100));
            Assert.Equal(99, Health("Enemy"), 3);
        }
    }
}

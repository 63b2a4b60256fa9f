/*
 * Checks how characters are built, how movement input eases the animator, how jumping and turning
 * behave, and when a character with nothing below it dies. Each test starts from the scene that
 * Play builds and drives it through Run lines such as "OnMove 0 1" or "wait 40". It reads results
 * back from transforms and the player's animator floats, and uses Until where an outcome takes an
 * unknown number of frames.
 */
using System.Linq;
using Example;
using Regret.Core;
using Regret.Core.Controller;
using Regret.Core.Data;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MovementTests : Play
    {
        [Fact]
        public void Factories_build_their_type_in_place_and_leave()
        {
            // The test expects these results from the scene's factories: the enemy stands at (0,
            // 0, 1.5) facing 180 degrees, the player carries its controller name, and the enemy
            // factory object is gone.
            var enemy = GameObject.Find("Enemy");
            Assert.True(Vector3.Distance(new Vector3(0, 0, 1.5f), enemy.transform.position) < 1e-3f);
            Assert.InRange(Heading("Enemy"), 179.9f, 180.1f);
            Assert.Equal("Player", Of<PlayerController>("Player").controllerName);
            Assert.Null(GameObject.Find("Enemy Factory"));

            // Object.Destroy takes effect at the end of a frame, so after the frame below Find
            // returns the newly built merchant, which with default parameters stands at the origin
            // with no rotation.
            Object.Destroy(GameObject.Find("Merchant"));
            CharacterFactory.Build("Merchant");
            Game.Frame();
            Assert.Equal(0, GameObject.Find("Merchant").transform.position.magnitude, 3);
            Assert.Equal(Quaternion.identity, GameObject.Find("Merchant").transform.rotation);
            Assert.Equal("Merchant", Of<BasicController>("Merchant").controllerName);
        }

        [Fact]
        public void Moving_and_sprinting_ease_the_animator_input()
        {
            // The ranges allow for easing that stops just short of its target: about 1 when
            // moving, about 2 when sprinting, and 0 once both inputs are released.
            Run("OnMove 0 1", "wait 40");
            Assert.InRange(Float("InY"), 0.98f, 1f);
            Run("OnSprint 1", "wait 60");
            Assert.InRange(Float("InY"), 1.98f, 2f);
            Run("OnSprint 0", "OnMove 0 0", "wait 80");
            Assert.InRange(Float("InY"), 0f, 0.01f);
        }

        [Fact]
        public void Jumping_rises_to_jump_power_then_lands_and_only_from_the_ground()
        {
            var player = Of<PlayerController>("Player");
            var body = Of<Rigidbody>("Player");
            Run("OnJump 1");
            var highest = 0f;
            // Game.Frame sits in the loop's step, so Jump is sampled once per frame for 20 frames
            // and its peak is kept.
            for (var i = 0; i < 20; i++, Game.Frame())
                highest = System.Math.Max(highest, Float("Jump"));
            Assert.True(highest >= player.jumpPower);
            Assert.True(Float("GroundDistance") > player.groundedCheckDistance);

            var rising = body.velocity.y;
            Run("OnJump 1");
            // A second jump while airborne must not lift the body, so its upward velocity can only
            // keep falling.
            Assert.True(body.velocity.y < rising);
            Assert.True(Until(() => Float("GroundDistance") < player.groundedCheckDistance, 60));
            Assert.Equal(0, player.transform.position.y, 3);
        }

        [Fact]
        public void The_body_turns_toward_the_camera_unless_looking_around_or_attacking()
        {
            Run("look 90 0", "wait 30");
            Assert.InRange(Heading("Player"), 89.5f, 90.5f);
            Run("OnLookAround 1", "look 200 0", "wait 30");
            Assert.InRange(Heading("Player"), 89.5f, 90.5f);
            Run("OnLookAround 0", "OnAttack 1", "wait 10");
            var attacking = Heading("Player");
            Run("wait 20");
            Assert.Equal(attacking, Heading("Player"), 3);
            // Below 199 shows that the heading froze partway, short of the 200 degrees the camera
            // looks toward.
            Assert.True(attacking < 199);
            Run("OnAttack 0", "wait 30");
            Assert.InRange(Heading("Player"), 199.5f, 200.5f);
        }

        [Fact]
        public void A_character_with_no_ground_below_dies_after_fall_to_death_time()
        {
            CharacterFactory.Build("Enemy", new CharacterFactory.FactoryParameters { position = new Vector3(500, 0, 0) });
            Game.Frame();
            var falling = Object.FindObjectsOfType<CharacterData>().Single(d => d.transform.position.x > 400);
            Run("wait 240");
            Assert.False(falling.isDead);
            Assert.True(Until(() => falling.isDead, 40));
            Run("wait 5");
        }
    }
}

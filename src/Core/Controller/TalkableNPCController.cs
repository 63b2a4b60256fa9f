/*
 * An NPC that, when a player interacts, plays the PlayableDirector on its object and remembers
 * that player.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Regret.Core.Controller
{
    public class TalkableNPCController : BasicController
    {
        private PlayerController interactingController;
        public override PlayerController InteractingController { get => interactingController; set => interactingController = value; }

        public override void Interact(PlayerController controller)
        {
            // Requires a PlayableDirector on the same object.
            GetComponent<PlayableDirector>().Play();

            InteractingController = controller;
        }
    }
}

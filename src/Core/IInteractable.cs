/*
 * The contract for objects the player's centre-screen ray can label and interact with.
 */
using UnityEngine;

namespace Regret.Core
{
    using Core.Controller;


    interface IInteractable
    {
        string InteractLabel { get; }
        PlayerController InteractingController { get; set; }
        void Interact(PlayerController controller);
    }
}

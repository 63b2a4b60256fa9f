/*
 * A shopkeeper NPC that faces the player who interacted with it and can open its store for them.
 * Start replaces the assigned StoreAsset with its Clone and calls GetSales(salesCount) on that
 * object. OpenStore passes the store to the interacting player and clears the link.
 */
using Regret.Core.Store;
using UnityEngine;

namespace Regret.Core.Controller
{
    public class StoreNPCController : TalkableNPCController
    {
        public int salesCount;

        public StoreAsset storeAsset;


        protected override void Start()
        {
            base.Start();

            storeAsset = storeAsset.Clone() as StoreAsset;
            storeAsset.GetSales(salesCount);
        }


        protected override void Update()
        {
            base.Update();

            if (InteractingController)
                SetRotation(Quaternion.LookRotation(InteractingController.transform.position - transform.position));
        }


        public void OpenStore()
        {
            if (!InteractingController)
                return;

            InteractingController.VisitStore(storeAsset);
            // Clearing the link stops Update turning the NPC toward the player.
            InteractingController = null;
        }
    }
}

/*
 * Item subtype that only adds an override action clip field.
 */
using Regret.Internal.Item;
using UnityEngine;

namespace Regret.Core.ItemManagement
{
    class UsableItem : Item
    {
        public AnimationClip overrideAction;



    }
}

/*
 * Caches the Inventory component on the same object at Start.
 */
using Regret.Core.ItemManagement;
using UnityEngine;

namespace Regret.Core.EffectManagement
{
    public class EffectManager : MonoBehaviour
    {
        Inventory inventory;


        void Start()
        {
            inventory = GetComponent<Inventory>();
        }


        void Update()
        {

        }
    }
}

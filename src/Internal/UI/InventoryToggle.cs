/*
 * A UI Toggle that, in Start, looks up the Text at its Background/Text child path and stores it as
 * label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Regret.Internal.UI
{
    public class InventoryToggle : Toggle
    {
        public Text label;

        protected override void Start()
        {
            base.Start();
            this.label = transform.Find("Background").
                                   Find("Text").
                                   GetComponent<Text>();
        }
    }
}

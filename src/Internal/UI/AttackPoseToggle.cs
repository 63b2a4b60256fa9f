/*
 * A UI Toggle that, in Start, finds the Text at its Background/Text child path and keeps it as
 * label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Regret.Internal.UI
{
    public class AttackPoseToggle : Toggle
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

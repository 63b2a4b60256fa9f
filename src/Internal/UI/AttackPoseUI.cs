/*
 * Each frame labels the child attack pose toggles, in order, with the manager's pose names and
 * turns on the toggle whose index equals UsingPose; toggles beyond the pose count show no text.
 */
using Regret.Core.SkillManagement;
using UnityEngine;

namespace Regret.Internal.UI
{
    public class AttackPoseUI : MonoBehaviour
    {
        public AttackPoseManager attackPoseManager;
        public AttackPoseToggle[] poses;

        private void Start()
        {
            // Replaces any list set in the inspector with the toggles found under this object.
            poses = GetComponentsInChildren<AttackPoseToggle>();
        }

        private void Update()
        {
            var i = 0;
            foreach (var toggle in poses)
            {
                toggle.label.text = null;
                if (i < attackPoseManager.poses.Count)
                {
                    toggle.label.text = attackPoseManager.poses[i].name;
                    if (attackPoseManager.UsingPose == i)
                    {
                        toggle.isOn = true;
                    }
                }

                i++;
            }
        }
    }
}

/*
 * Keeps the named attack pose clips and the index of the pose in use, and swaps the chosen clip
 * into an Animator in place of the "Sword And Shield Slash" clip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Regret.Core.SkillManagement
{
    public class AttackPoseManager : MonoBehaviour
    {
        [Serializable]
        public struct ActionPose
        {
            public String name;
            public AnimationClip clip;
        }

        public List<ActionPose> poses;

        [SerializeField] private int usingPose;

        public int UsingPose
        {
            get => usingPose;
            set
            {
                // Only the upper bound is checked, so values at or past the count are ignored
                // while negative ones are stored.
                if (value < poses.Count)
                {
                    usingPose = value;
                }
            }
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void OverrideClip(Animator animator)
        {
            // Wraps the animator's current controller so only that one clip is replaced.
            var aoc = new AnimatorOverrideController(animator.runtimeAnimatorController);
            aoc["Sword And Shield Slash"] = poses[usingPose].clip;
            animator.runtimeAnimatorController = null;
            animator.runtimeAnimatorController = aoc;
        }
    }
}

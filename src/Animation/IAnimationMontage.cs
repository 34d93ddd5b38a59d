using UnityEngine;

namespace Animation
{
    public interface IAnimationMontage
    {
        /// <summary>
        /// Higher values can interrupt lower ones.
        /// </summary>
        public int GetPriority();
        
        // Animator to evaluate the current conditions of the montage
        public AnimationClip GetAnimationClip(Animator animator);
    }
}

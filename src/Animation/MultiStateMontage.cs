/*
 * A montage asset holding an ordered list of clip entries, plus a priority that AnimationSystem
 * uses to decide whether it may replace the montage that is playing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Animation
{
    [CreateAssetMenu(fileName = "NewMultiStateAnimationMontage", menuName = "Animation/Montage")]
    public class MultiStateMontage : ScriptableObject, IAnimationMontage
    {
        [SerializeField]
        [Tooltip("Higher priority can cancel lower priority montages")]
        private int priority = 0;
        
        [SerializeField]
        private List<MontageData> montageData = new();

        public int GetPriority()
        {
            return priority;
        }

        // Will return the first matching animation clip.
        public AnimationClip GetAnimationClip(Animator animator)
        {
            // List order settles ties: the first entry whose conditions all hold wins. When none
            // hold, null comes back, which AnimationSystem treats as having no clip.
            return montageData.Where(montage => montage.CanTransition(animator))
                .Select(montage => montage.animation).FirstOrDefault();
        }
    }
}

/*
 * One selectable clip of a montage, usable only when every condition holds. An empty conditions
 * list makes CanTransition return true, so that entry always matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Animation
{
    [Serializable]
    public class MontageData
    {
        [Tooltip("Only used for displaying in editor UI. (has no gameplay effect)")]
        public string devName;

        public AnimationClip animation;

        public List<AnimationCondition> conditions = new();

        public bool CanTransition(Animator animator)
        {
            return conditions.All(condition => condition.IsMet(animator));
        }
    }
}

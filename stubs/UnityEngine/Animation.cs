// Stand-in for UnityEngine's Animator and HumanBodyBones: bones found by name in the hierarchy; nothing is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones { Hips = 0, LeftFoot = 5, RightFoot = 6, Spine = 7, Chest = 8, Head = 10, LeftHand = 17, RightHand = 18 }

    /// <summary>A humanoid rig here is a hierarchy with transforms named after HumanBodyBones
    /// ("Hips", "Spine", "Head", "RightHand"...; case ignored).</summary>
    public sealed class Animator : Behaviour
    {
        /// <summary>True when the hierarchy has a Hips, Spine or Head transform.</summary>
        public bool isHuman => Find(HumanBodyBones.Hips) != null || Find(HumanBodyBones.Spine) != null || Find(HumanBodyBones.Head) != null;

        /// <summary>Depth first; null when the rig is not humanoid or has no such bone.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (!isHuman) return null;
            return Find(humanBoneId);
        }

        Transform Find(HumanBodyBones bone)
        {
            if (owner == null) return null;
            return Search(transform, bone.ToString());
        }

        static Transform Search(Transform t, string name)
        {
            foreach (Transform child in t)
            {
                if (string.Equals(child.gameObject.name, name, StringComparison.OrdinalIgnoreCase)) return child;
                var found = Search(child, name);
                if (found != null) return found;
            }
            return null;
        }
    }
}

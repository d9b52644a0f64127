// Stand-in for UnityEngine's Animator and HumanBodyBones: bones found by name in the animated
// hierarchy and animation parameters kept as plain values; nothing is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips = 0,
        LeftUpperLeg = 1,
        RightUpperLeg = 2,
        LeftLowerLeg = 3,
        RightLowerLeg = 4,
        LeftFoot = 5,
        RightFoot = 6,
        Spine = 7,
        Chest = 8,
        Neck = 9,
        Head = 10,
        LeftShoulder = 11,
        RightShoulder = 12,
        LeftUpperArm = 13,
        RightUpperArm = 14,
        LeftLowerArm = 15,
        RightLowerArm = 16,
        LeftHand = 17,
        RightHand = 18,
    }

    /// <summary>A humanoid rig here is a hierarchy with transforms named after HumanBodyBones
    /// ("Hips", "Spine", "Head", "RightHand"...; case ignored).</summary>
    public sealed class Animator : Behaviour
    {
        [SerializeField] float m_Speed = 1f;
        [SerializeField] bool m_ApplyRootMotion;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public float speed { get => m_Speed; set => m_Speed = value; }
        public bool applyRootMotion { get => m_ApplyRootMotion; set => m_ApplyRootMotion = value; }

        /// <summary>True when the hierarchy has a Hips, Spine or Head transform.</summary>
        public bool isHuman => Find(HumanBodyBones.Hips) != null || Find(HumanBodyBones.Spine) != null || Find(HumanBodyBones.Head) != null;

        /// <summary>The transform below this object named after the bone (depth first), or null
        /// when the rig is not humanoid or has no such bone.</summary>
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

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetInteger(string name, int value) => ints[name] = value;
        public int GetInteger(string name) => ints.TryGetValue(name, out var v) ? v : 0;
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        /// <summary>A trigger stays set until ResetTrigger (nothing consumes it here).</summary>
        public void SetTrigger(string name) => bools[name] = true;
        public void ResetTrigger(string name) => bools[name] = false;
    }
}

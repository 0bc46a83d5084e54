// Stand-in for UnityEngine.Animator, Avatar, RuntimeAnimatorController and HumanBodyBones (engine): bone lookup; parameters are not kept, no playback.
using System;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        LeftLowerLeg = 3,
        RightLowerLeg = 4,
        Head = 10,
        LeftLowerArm = 15
    }

    // Placeholder asset: {"type": "RuntimeAnimatorController"}.
    public class RuntimeAnimatorController : Object
    {
    }

    // Placeholder asset: {"type": "Avatar", "fields": {"_isHuman": true}}.
    public sealed class Avatar : Object
    {
        [SerializeField] private bool _isHuman;

        public bool isHuman => _isHuman;

        public bool isValid => true;
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public Avatar avatar { get; set; }

        public bool applyRootMotion { get; set; }

        public static int StringToHash(string name)
        {
            // FNV-1a: the same id for a name in every run.
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            return unchecked((int)hash);
        }

        // Nothing reads parameters back, so there is nothing to keep or reset.
        public void Rebind()
        {
        }

        public void SetBool(int id, bool value)
        {
        }

        // A human avatar's bone is the first descendant named after it ("Head", or a rig prefix such as "mixamorig:Head").
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (avatar == null || !avatar.isHuman)
            {
                return null;
            }
            string bone = humanBoneId.ToString();
            return Find(transform, bone);
        }

        private static Transform Find(Transform parent, string bone)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.name == bone || child.name.EndsWith(":" + bone, StringComparison.Ordinal))
                {
                    return child;
                }
            }
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform found = Find(parent.GetChild(i), bone);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}

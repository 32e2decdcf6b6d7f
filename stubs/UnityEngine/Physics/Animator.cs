// Stand-in for the Unity engine: animation (Animator, AnimatorStateInfo, StateMachineBehaviour, legacy Animation).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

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
        RightHand = 18
    }

    public struct AnimatorStateInfo
    {
        internal int fullPathHash;
        internal int shortNameHash;
        internal float normalizedTimeValue;

        public float normalizedTime { get { return normalizedTimeValue; } }

        /// <summary>True for the state's own name or its "Layer.State" path.</summary>
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == fullPathHash || hash == shortNameHash;
        }
    }

    /// <summary>Its callbacks are made by whoever plays the engine's part.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>Plays nothing: keeps parameters (a trigger is a bool set until cleared), layer weights and states.</summary>
    public class Animator : Behaviour
    {
        Dictionary<int, float> floats = new Dictionary<int, float>();
        Dictionary<int, bool> bools = new Dictionary<int, bool>();
        Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();
        bool applyRootMotionValue;
        AnimatorCullingMode cullingModeValue;

        /// <summary>Host: the bone transforms of a humanoid rig, as its avatar would map them.</summary>
        public Dictionary<HumanBodyBones, Transform> boneTransforms = new Dictionary<HumanBodyBones, Transform>();

        public bool applyRootMotion { get { return applyRootMotionValue; } set { applyRootMotionValue = value; } }
        public AnimatorCullingMode cullingMode { get { return cullingModeValue; } set { cullingModeValue = value; } }
        public bool isInitialized { get { return gameObject != null && gameObject.activeInHierarchy; } }

        /// <summary>CRC-32 of the name's UTF-8 bytes: stable across runs.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        /// <summary>
        /// Setting an id that was never defined adds it here; Unity sets only parameters the
        /// controller defines and warns that any other parameter does not exist.
        /// </summary>
        public void SetFloat(int id, float value) { floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        /// <summary>
        /// An unknown id gives 0 without a message in this stub, whereas Unity also warns that the
        /// parameter does not exist.
        /// </summary>
        public float GetFloat(int id) { float v; return floats.TryGetValue(id, out v) ? v : 0f; }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; return bools.TryGetValue(id, out v) && v; }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        /// <summary>
        /// The trigger stays true until something else sets it false, unlike Unity, where a
        /// transition that uses a trigger resets it.
        /// </summary>
        public void SetTrigger(int id) { bools[id] = true; }

        public float GetLayerWeight(int layerIndex) { float w; return layerWeights.TryGetValue(layerIndex, out w) ? w : (layerIndex == 0 ? 1f : 0f); }
        public void SetLayerWeight(int layerIndex, float weight) { layerWeights[layerIndex] = weight; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info;
            return states.TryGetValue(layerIndex, out info) ? info : default(AnimatorStateInfo);
        }

        /// <summary>
        /// The new state shows at once in GetCurrentAnimatorStateInfo here; in Unity, Play takes
        /// effect at the animator's next update.
        /// </summary>
        public void Play(string stateName) { SetCurrentState(0, stateName, 0f); }

        /// <summary>Evaluates the animator; the stand-in plays nothing, so the state stays as set.</summary>
        public void Update(float deltaTime) { }

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            Transform t;
            return boneTransforms.TryGetValue(humanBoneId, out t) ? t : null;
        }

        /// <summary>Host: sets a layer's current state, by name ("Run") or path ("Base Layer.Run"; other layers "Layer N").</summary>
        public void SetCurrentState(int layer, string stateName, float normalizedTime = 0f)
        {
            string shortName = stateName;
            string fullPath = stateName;
            int dot = stateName.LastIndexOf('.');
            if (dot >= 0) shortName = stateName.Substring(dot + 1);
            else fullPath = (layer == 0 ? "Base Layer" : "Layer " + layer) + "." + stateName;
            states[layer] = new AnimatorStateInfo
            {
                fullPathHash = StringToHash(fullPath),
                shortNameHash = StringToHash(shortName),
                normalizedTimeValue = normalizedTime
            };
        }
    }

    [Serializable]
    public sealed class AnimationState
    {
        float speedValue = 1f;
        public float speed { get { return speedValue; } set { speedValue = value; } }
    }

    /// <summary>Legacy animation: keeps a state per clip name, created when first asked for.</summary>
    public class Animation : Behaviour
    {
        Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                // An unknown clip name creates a state here, unlike Unity, where the indexer gives
                // null for a name with no clip.
                if (!states.TryGetValue(name, out state))
                {
                    state = new AnimationState();
                    states[name] = state;
                }
                return state;
            }
        }
    }
}

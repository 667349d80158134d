// Stand-in for the Unity engine: Animator (parameters, the current state and its clip, humanoid
// bones found by name), animator controllers and override controllers, blank placeholder
// AnimationClips, and a NavMeshAgent that walks its transform in a straight line.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        /// <summary>Length in seconds (the placeholder clip's only content).</summary>
        public float length;
    }

    [Serializable]
    public class AnimatorState
    {
        public string name;
        public AnimationClip motion;
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] internal List<AnimatorState> states = new List<AnimatorState>();

        internal virtual AnimationClip ClipFor(AnimationClip placeholder) => placeholder;
        internal virtual AnimatorState FindState(string stateName) => states.FirstOrDefault(s => s.name == stateName);
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly RuntimeAnimatorController baseController;
        private readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            baseController = controller;
            name = controller.name;
        }

        public AnimationClip this[string name]
        {
            get => overrides.TryGetValue(name, out AnimationClip clip) ? clip : baseController.states.Select(s => s.motion).FirstOrDefault(m => m != null && m.name == name);
            set => overrides[name] = value;
        }

        internal override AnimationClip ClipFor(AnimationClip placeholder) =>
            placeholder != null && overrides.TryGetValue(placeholder.name, out AnimationClip clip) && clip != null ? clip : baseController.ClipFor(placeholder);

        internal override AnimatorState FindState(string stateName) => baseController.FindState(stateName);
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, LeftToes, RightToes, Neck, Head
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private readonly HashSet<string> triggers = new HashSet<string>();
        private AnimationClip currentClip;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }

        /// <summary>
        /// Triggers are never cleared here, so GetTrigger stays true after a state change; Unity
        /// resets a trigger once a transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => triggers.Add(name);
        public bool GetTrigger(string name) => triggers.Contains(name);
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
        public void SetFloat(string name, float value) => floats[name] = value;

        /// <summary>Evaluates the animator; the placeholder clips carry no motion to apply.</summary>
        public void Update(float deltaTime) { }

        /// <summary>
        /// Only the clip is switched, at once: the transition duration, layer and time offset are
        /// ignored, whereas Unity blends over fixedTransitionDuration.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer, float fixedTimeOffset)
        {
            AnimatorState state = runtimeAnimatorController?.FindState(stateName);
            if (state == null)
            {
                Debug.LogWarning($"Animator.GotoState: State could not be found: {stateName}");
                return;
            }
            currentClip = runtimeAnimatorController.ClipFor(state.motion);
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) =>
            currentClip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = currentClip } };

        public Transform GetBoneTransform(HumanBodyBones humanBoneId) =>
            Engine.AllTransforms(transform).FirstOrDefault(t => t.name == humanBoneId.ToString());
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        private Vector3 destinationValue;
        private bool hasPath;

        public float speed { get; set; } = 3.5f;
        public bool autoBraking { get; set; } = true;
        public float stoppingDistance { get; set; }
        public bool isStopped { get; set; }
        /// <summary>
        /// Always false, unlike Unity, where it is true while a newly requested path is still being
        /// computed.
        /// </summary>
        public bool pathPending => false;
        public Vector3 velocity { get; private set; }

        public Vector3 destination
        {
            get => destinationValue;
            set { destinationValue = value; hasPath = true; }
        }

        public float remainingDistance
        {
            get
            {
                if (!hasPath) return 0f;
                Vector3 d = destinationValue - transform.position;
                d.y = 0f;
                return d.magnitude;
            }
        }

        private void Update()
        {
            velocity = Vector3.zero;
            if (!hasPath || isStopped) return;
            Vector3 target = new Vector3(destinationValue.x, transform.position.y, destinationValue.z);
            Vector3 before = transform.position;
            // The agent slides straight at constant speed, ignoring stoppingDistance, autoBraking
            // and the mesh, whereas Unity's agent follows a computed path and stops within
            // stoppingDistance.
            transform.position = Vector3.MoveTowards(before, target, speed * Time.deltaTime);
            velocity = (transform.position - before) / Time.deltaTime;
            Vector3 heading = target - before;
            if (heading != Vector3.zero) transform.rotation = Quaternion.LookRotation(heading);
        }

        private void OnDisable() => velocity = Vector3.zero;
    }
}

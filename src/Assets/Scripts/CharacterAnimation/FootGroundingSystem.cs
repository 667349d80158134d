/*
 * Keeps an animated humanoid on the ground each frame, after animation has posed it, and can steer
 * it back to an anchor point. Start must run first: it caches the animator's bones, the toe bases
 * and the hips offset, or disables the component if no Animator exists. LateUpdate then runs a
 * fixed order. It refreshes the ground height and applies any drift step. It moves the whole
 * object so the lower toe base eases toward the ground. It moves the hips against the lowest foot,
 * then holds the lower foot to a planted spot. TriggerDriftCorrection starts a coroutine that sets
 * the translation and turn rate which LateUpdate applies while isCorrectingDrift is true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CharacterAnimation
{
    /// <summary>
    /// This system prevents floating and ensures characters stand firmly on the ground
    /// by adjusting their body position and planting their feet.
    /// 
    /// Features:
    /// - Toe Base Grounding: Translates the entire object so lowest toe bases sits at ground height
    /// - Body ground adjustment (prevents floating)
    /// - Foot planting (prevents sliding/anti-locking)
    /// - Ground height sampling
    /// - Smooth transitions
    /// 
    /// Requirements:
    /// - If Ground Transform is set (like a table), it will use that height
    /// - Works with existing animations and procedural systems
    /// </summary>
    public class FootGroundingSystem : MonoBehaviour
    {
        [Header("Setup")]
        [Tooltip("The Animator component (auto-finds if not set)")]
        [SerializeField] private Animator animator;

        [Tooltip("Optional ground transform. If not set, uses raycasting.")]
        [SerializeField] private Transform groundTransform;

        [Tooltip("Extra height offset above ground for toe base placement")]
        [SerializeField] private float toeGroundOffset = 0f;

        [Header("Body Grounding")]
        [Tooltip("Enable body height adjustment to keep feet on ground")]
        [SerializeField] private bool enableBodyGrounding = true;

        [Tooltip("How quickly the body adjusts to ground height")]
        [SerializeField] private float bodyAdjustSpeed = 10f;

        [Header("Foot Planting (Anti-Slide)")]
        [Tooltip("Enable foot position locking to prevent sliding")]
        [SerializeField] private bool enableFootPlanting = true;

        [Tooltip("How quickly foot transitions to planted position")]
        [SerializeField] private float footPlantSpeed = 15f;

        [Tooltip("Maximum distance foot can be corrected (prevents teleporting)")]
        [SerializeField] private float maxFootCorrection = 0.3f;

        [Tooltip("Foot speed (m/s) above which the foot is stepping, not sliding, and is not held to its planted spot")]
        [SerializeField] private float footReleaseSpeed = 0.05f;

        [Header("Foot Settings")]
        [Tooltip("Height offset for foot from ground")]
        [SerializeField] private float footHeightOffset = 0.05f;

        [Header("Toe Base Grounding")]
        [Tooltip("Enable translating the entire object so the lowest toe base sits on the ground")]
        [SerializeField] private bool enableToeBaseGrounding = true;

        [Tooltip("How quickly the object translates to match toe grounding")]
        [SerializeField] private float toeGroundingSpeed = 15f;

        [Tooltip("If true, correction modifies transform directly. If false, relies on custom OnAnimatorMove handling.")]
        [SerializeField] private bool applyCorrectionTransforms = true;

        [Header("Drift Correction (Root Motion Fix)")]
        [Tooltip("The static world point the character should return to.")]
        [SerializeField] private Transform anchorOrigin;

        [Tooltip("The target to face during transitions (usually Main Camera).")]
        [SerializeField] private Transform lookTarget;

        private Transform hips;
        private Transform leftFoot;
        private Transform rightFoot;
        private Transform leftToeBase;
        private Transform rightToeBase;

        private Vector3 leftFootLastPos;
        private Vector3 rightFootLastPos;
        private Vector3 leftFootPlantedPos;
        private Vector3 rightFootPlantedPos;
        private bool leftFootPlanted = false;
        private bool rightFootPlanted = false;

        private float currentBodyOffset = 0f;
        private float targetBodyOffset = 0f;
        private Vector3 originalHipsPos;

        /// <summary>
        /// Starts at zero; it changes only when groundTransform is set or SetGroundHeight is
        /// called, so with neither it stays at its last value.
        /// </summary>
        private float groundHeight = 0f;
        
        // Drift correction
        private Coroutine driftCorrectionRoutine;
        /// <summary>
        /// Holds a velocity in units per second, scaled by Time.deltaTime in LateUpdate, despite
        /// its name.
        /// </summary>
        private Vector3 driftTranslationPerFrame;
        private float driftRotationSpeed;
        private bool isCorrectingDrift;

        void Start()
        {
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            if (animator == null)
            {
                Debug.LogError("[FootGroundingSystem] No Animator found!");
                enabled = false;
                return;
            }

            // Auto-find Main Camera if lookTarget is not set
            if (lookTarget == null && Camera.main != null)
            {
                lookTarget = Camera.main.transform;
            }
            if (anchorOrigin == null)
            {
                Debug.LogWarning("Anchor point not set");
            }
            CacheBoneTransforms();
            FindToeBasesInHierarchy();
            
            // Stored relative to the object because toe grounding and drift correction move the
            // object, and UpdateBodyGrounding adds the current object height back.
            if (hips != null) originalHipsPos = hips.position - transform.position; // relative to the object, which grounding and drift correction move
            if (leftFoot != null) { leftFootLastPos = leftFoot.position; leftFootPlantedPos = leftFoot.position; }
            if (rightFoot != null) { rightFootLastPos = rightFoot.position; rightFootPlantedPos = rightFoot.position; }
            
            UpdateGroundHeight();
        }

        void LateUpdate()
        {
            if (animator == null) return;

            UpdateGroundHeight();

            // When applyCorrectionTransforms is false the coroutine still computes the drift
            // values, but nothing here moves the object.
            if (isCorrectingDrift && applyCorrectionTransforms)
            {
                transform.position += driftTranslationPerFrame * Time.deltaTime;
                transform.Rotate(0f, driftRotationSpeed * Time.deltaTime, 0f);
            }

            // Update toe base grounding first (this translates the whole object)
            if (enableToeBaseGrounding)
            {
                UpdateToeBaseGrounding();
            }

            if (enableBodyGrounding)
            {
                UpdateBodyGrounding();
            }

            if (enableFootPlanting)
            {
                UpdateFootPlanting();
            }

            // Recorded after planting has moved the feet, so next frame's speed in UpdateFootPlant
            // measures motion from the corrected position.
            if (leftFoot != null) leftFootLastPos = leftFoot.position;
            if (rightFoot != null) rightFootLastPos = rightFoot.position;
        }

        public void TriggerDriftCorrection(float fadeDuration, float clipDuration)
        {
            // Correction only runs with root motion on; otherwise the call does nothing.
            if (!animator.applyRootMotion)
            {
                return;
            }

            // Stopping an old run can leave isCorrectingDrift true with stale values, so it is
            // cleared before the new run waits out its half fade.
            if (driftCorrectionRoutine != null) StopCoroutine(driftCorrectionRoutine);
            isCorrectingDrift = false;
            driftCorrectionRoutine = StartCoroutine(DriftCorrectionCoroutine(fadeDuration, clipDuration));
        }

        private IEnumerator DriftCorrectionCoroutine(float fadeDuration, float clipDuration)
        {
            // Correction starts halfway through the crossfade; for example a 0.5 s fade waits 0.25
            // s.
            float halfFade = fadeDuration * 0.5f;
            yield return new WaitForSeconds(halfFade);

            // Without an anchor or a look target the run ends here and applies no correction.
            if (anchorOrigin == null || lookTarget == null) yield break;

            Vector3 dirToTarget = (lookTarget.position - transform.position).normalized;
            // Flattening after normalizing leaves a shorter vector, which LookRotation accepts
            // because only direction matters; the zero check catches a target straight above or
            // below.
            dirToTarget.y = 0;
            float targetYRotationDiff = 0f;
            if (dirToTarget != Vector3.zero)
            {
                float targetAngle = Quaternion.LookRotation(dirToTarget).eulerAngles.y;
                // DeltaAngle gives the shortest signed turn, for example +20 degrees from 350 to
                // 10 rather than -340.
                targetYRotationDiff = Mathf.DeltaAngle(transform.eulerAngles.y, targetAngle);
            }

            Vector3 totalPosOffset = anchorOrigin.position - transform.position;
            totalPosOffset.y = 0;

            // The correction is spread over the rest of the clip, with at least 0.1 s; for example
            // a fade of 0.5 and a clip of 2 give 1.75 s, so a 3.5 m offset moves at 2 m/s.
            float activeCorrectionTime = Mathf.Max(0.1f, clipDuration - halfFade);

            driftTranslationPerFrame = totalPosOffset / activeCorrectionTime;
            driftRotationSpeed = targetYRotationDiff / activeCorrectionTime;
            isCorrectingDrift = true;

            yield return new WaitForSeconds(activeCorrectionTime);

            isCorrectingDrift = false;
            driftTranslationPerFrame = Vector3.zero;
            driftRotationSpeed = 0f;
        }

        void CacheBoneTransforms()
        {
            hips = animator.GetBoneTransform(HumanBodyBones.Hips);
            leftFoot = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
            rightFoot = animator.GetBoneTransform(HumanBodyBones.RightFoot);
        }

        void FindToeBasesInHierarchy()
        {
            // Try Animator bone first
            if (animator != null)
            {
                leftToeBase = animator.GetBoneTransform(HumanBodyBones.LeftToes);
                rightToeBase = animator.GetBoneTransform(HumanBodyBones.RightToes);
            }

            // Fallback to name search
            if (leftToeBase == null)
            {
                leftToeBase = FindChildRecursive(transform, "LeftToeBase");
            }
            if (rightToeBase == null)
            {
                rightToeBase = FindChildRecursive(transform, "RightToeBase");
            }

            if (leftToeBase == null)
            {
                Debug.LogWarning("[FootGroundingSystem] Could not find LeftToeBase in hierarchy!");
            }
            else
            {
                Debug.Log($"[FootGroundingSystem] Found LeftToeBase: {GetTransformPath(leftToeBase)}");
            }

            if (rightToeBase == null)
            {
                Debug.LogWarning("[FootGroundingSystem] Could not find RightToeBase in hierarchy!");
            }
            else
            {
                Debug.Log($"[FootGroundingSystem] Found RightToeBase: {GetTransformPath(rightToeBase)}");
            }
        }

        /// <summary>
        /// Depth-first search of descendants only, not parent itself, returning the first match in
        /// visiting order or null if none.
        /// </summary>
        Transform FindChildRecursive(Transform parent, string name)
        {
            foreach (Transform child in parent)
            {
                if (child.name == name)
                    return child;

                Transform found = FindChildRecursive(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Builds a root-first slash-separated path for the log messages.
        /// </summary>
        string GetTransformPath(Transform t)
        {
            string path = t.name;
            Transform parent = t.parent;
            while (parent != null)
            {
                path = parent.name + "/" + path;
                parent = parent.parent;
            }
            return path;
        }

        void UpdateGroundHeight()
        {
            if (groundTransform != null)
            {
                groundHeight = groundTransform.position.y;
            }
        }

        /// <summary>
        /// The position argument is not used; every point gets the same height.
        /// </summary>
        float GetGroundHeightAtPosition(Vector3 position)
        {
            return groundTransform != null ? groundTransform.position.y : groundHeight;
        }

        void UpdateToeBaseGrounding()
        {
            if (leftToeBase == null || rightToeBase == null)
            {
                return;
            }

            // Get current toe base heights in world space
            float leftToeBaseY = leftToeBase.position.y;
            float rightToeBaseY = rightToeBase.position.y;

            // Find the lowest toe base
            float lowestToeBaseY = Mathf.Min(leftToeBaseY, rightToeBaseY);

            // Calculate where the toe should be (ground height + offset)
            float targetToeBaseY = groundHeight + toeGroundOffset;

            // Calculate how much we need to translate the object
            // If toe is below target, we need to move object UP (positive offset)
            // If toe is above target, we need to move object DOWN (negative offset)
            float heightAdjustment = targetToeBaseY - lowestToeBaseY;

            // Translate the entire object
            Vector3 currentPos = transform.position;
            // Mathf.Lerp clamps its factor to 1, so at low frame rates the object snaps fully to
            // the target. For example, a lowest toe at 0.1 over ground 0 at 60 fps with speed 15
            // moves down 0.025 this frame.
            float targetY = currentPos.y + heightAdjustment;
            Vector3 newPos = currentPos;
            newPos.y = Mathf.Lerp(currentPos.y, targetY, Time.deltaTime * toeGroundingSpeed);
            transform.position = newPos;
        }

        void UpdateBodyGrounding()
        {
            if (hips == null || leftFoot == null || rightFoot == null) return;

            float leftFootY = leftFoot.position.y;
            float rightFootY = rightFoot.position.y;
            float lowestFootY = Mathf.Min(leftFootY, rightFootY);

            float targetGroundHeight = groundHeight + footHeightOffset;
            // For example, a lowest foot at 0.25 with ground 0 and offset 0.05 gives 0.2, which
            // the hips are lowered by once the lerp converges.
            float requiredOffset = lowestFootY - targetGroundHeight;

            targetBodyOffset = requiredOffset;

            currentBodyOffset = Mathf.Lerp(currentBodyOffset, targetBodyOffset, Time.deltaTime * bodyAdjustSpeed);

            Vector3 pos = hips.position;
            // Only the hips' height is replaced; their horizontal position from the animation is
            // kept.
            pos.y = transform.position.y + originalHipsPos.y - currentBodyOffset;
            hips.position = pos;
        }

        void UpdateFootPlanting()
        {
            float leftFootY = leftFoot.position.y;
            float rightFootY = rightFoot.position.y;

            // Only the lower foot is planted each frame, and a tie goes to the right foot; the
            // other foot keeps its planted flag and spot untouched.
            if (leftFootY < rightFootY)
            {
                UpdateFootPlant(leftFoot, ref leftFootLastPos, ref leftFootPlantedPos, ref leftFootPlanted, "Left");
            }
            else
            {
                UpdateFootPlant(rightFoot, ref rightFootLastPos, ref rightFootPlantedPos, ref rightFootPlanted, "Right");
            }
        }

        void UpdateFootPlant(Transform foot, ref Vector3 lastPos, ref Vector3 plantedPos, ref bool isPlanted, string footName)
        {
            if (foot == null) return;

            Vector3 currentPos = foot.position;
            // Speed comes from last frame's recorded position. At 60 fps the default release speed
            // of 0.05 m/s is exceeded by any horizontal move over about 0.00083 m.
            Vector3 velocity = (currentPos - lastPos) / Time.deltaTime;
            Vector2 xzVelocity = new Vector2(velocity.x, velocity.z);
            float xzSpeed = xzVelocity.magnitude;

            float groundY = GetGroundHeightAtPosition(currentPos);

            // A planted foot keeps its spot; one moving faster than a slide is stepping and plants anew where it is
            if (!isPlanted || xzSpeed > footReleaseSpeed)
            {
                plantedPos = new Vector3(
                    currentPos.x,
                    groundY + footHeightOffset,
                    currentPos.z
                );
                isPlanted = true;
            }

            Vector3 delta = plantedPos - currentPos;
            delta.y = 0;
            // A planted spot far away is pulled toward by at most maxFootCorrection, for example
            // 0.3 of a 0.5 m gap.
            delta = Vector3.ClampMagnitude(delta, maxFootCorrection);

            Vector3 newPos = Vector3.Lerp(currentPos, currentPos + delta, Time.deltaTime * footPlantSpeed);
            // Height eases toward ground plus offset independently of the horizontal correction,
            // whether or not the foot is planted.
            newPos.y = Mathf.Lerp(currentPos.y, groundY + footHeightOffset, Time.deltaTime * footPlantSpeed);
            foot.position = newPos;
        }

        public void SetGroundTransform(Transform ground)
        {
            groundTransform = ground;
            // Refreshes immediately so the new surface's height applies before the next
            // LateUpdate.
            UpdateGroundHeight();
        }

        public void SetGroundHeight(float height)
        {
            // The transform is cleared so the next UpdateGroundHeight does not overwrite the fixed
            // height.
            groundTransform = null;
            groundHeight = height;
        }

        public void ResetFootPlanting()
        {
            // With the flags cleared, the next UpdateFootPlant call plants each foot where it then
            // stands.
            leftFootPlanted = false;
            rightFootPlanted = false;
            if (leftFoot != null) { leftFootLastPos = leftFoot.position; leftFootPlantedPos = leftFoot.position; }
            if (rightFoot != null) { rightFootLastPos = rightFoot.position; rightFootPlantedPos = rightFoot.position; }
            // Body grounding then eases from zero offset again instead of continuing from the old
            // value.
            currentBodyOffset = 0f;
        }

        /// <summary>
        /// Leaves toe base grounding unchanged; SetToeBaseGrounding controls that step.
        /// </summary>
        public void SetEnabled(bool bodyGrounding, bool footPlanting)
        {
            enableBodyGrounding = bodyGrounding;
            enableFootPlanting = footPlanting;
        }

        public void SetToeBaseGrounding(bool enabled)
        {
            enableToeBaseGrounding = enabled;
        }
    }
}

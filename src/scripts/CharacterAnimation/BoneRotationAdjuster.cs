/*
 * Finds the six humanoid leg bones once through the Animator, then each LateUpdate multiplies
 * every bone's local rotation by an inspector Euler offset. LateUpdate runs after the Animator has
 * posed the skeleton for the frame, so the offsets land on top of the animated pose. With
 * mirroring on, the right leg takes the left offsets with Y and Z negated, and the right-side
 * fields are ignored. Context-menu helpers log or zero the offsets, and gizmos mark the cached
 * bones during play.
 */
using UnityEngine;

namespace CharacterAnimation
{
    /// <summary>
    /// Adjusts leg bone rotations to remove unwanted leg rotation from hip rotation.
    /// Attach this to the GameObject with the Animator, or assign the Animator explicitly.
    /// </summary>
    public class BoneRotationAdjuster : MonoBehaviour
    {
        /// <summary>
        /// If left empty, Start looks for an Animator on this GameObject; if none is found, no
        /// bones are cached and every per-bone step does nothing.
        /// </summary>
        [Header("Setup")]
        [Tooltip("The Animator component (auto-finds if not set)")]
        [SerializeField] private Animator animator;

        [Header("Left Leg Adjustments")]
        [SerializeField] private bool adjustLeftLeg = true;
        /// <summary>
        /// Euler angles in degrees, applied in the bone's local space; a zero vector leaves that
        /// bone untouched.
        /// </summary>
        [SerializeField] private Vector3 leftUpperLegOffset = Vector3.zero;
        [SerializeField] private Vector3 leftLowerLegOffset = Vector3.zero;
        [SerializeField] private Vector3 leftFootOffset = Vector3.zero;

        [Header("Right Leg Adjustments")]
        [SerializeField] private bool adjustRightLeg = true;
        [SerializeField] private Vector3 rightUpperLegOffset = Vector3.zero;
        [SerializeField] private Vector3 rightLowerLegOffset = Vector3.zero;
        [SerializeField] private Vector3 rightFootOffset = Vector3.zero;

        /// <summary>
        /// While true, LateUpdate never reads the right-leg offset fields and PrintCurrentValues
        /// leaves them out.
        /// </summary>
        [Header("Mirror Mode")]
        [Tooltip("When enabled, left leg values are mirrored to right leg")]
        [SerializeField] private bool mirrorLeftToRight = true;

        [Header("Debug")]
        [SerializeField] private bool showBoneGizmos = true;
        /// <summary>
        /// Radius of the wire sphere in world units; the forward ray is three times this length.
        /// </summary>
        [SerializeField] private float gizmoSize = 0.05f;

        // Cached bone transforms
        private Transform leftUpperLeg;
        /// <summary>
        /// Each stays null when the Animator maps no bone for that slot, and each is only filled
        /// once Start has found an Animator.
        /// </summary>
        private Transform leftLowerLeg;
        private Transform leftFoot;
        private Transform rightUpperLeg;
        private Transform rightLowerLeg;
        private Transform rightFoot;

        private void Start()
        {
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            if (animator == null)
            {
                Debug.LogError("[BoneRotationAdjuster] No Animator found!");
                return;
            }

            // Bones are looked up only here, so assigning a different Animator after Start does
            // not refresh them.
            CacheBoneTransforms();
        }

        private void CacheBoneTransforms()
        {
            leftUpperLeg = animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
            leftLowerLeg = animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
            leftFoot = animator.GetBoneTransform(HumanBodyBones.LeftFoot);

            rightUpperLeg = animator.GetBoneTransform(HumanBodyBones.RightUpperLeg);
            rightLowerLeg = animator.GetBoneTransform(HumanBodyBones.RightLowerLeg);
            rightFoot = animator.GetBoneTransform(HumanBodyBones.RightFoot);

            Debug.Log($"[BoneRotationAdjuster] Bones cached:\n" +
                      $"  Left Upper Leg: {(leftUpperLeg != null ? leftUpperLeg.name : "NOT FOUND")}\n" +
                      $"  Left Lower Leg: {(leftLowerLeg != null ? leftLowerLeg.name : "NOT FOUND")}\n" +
                      $"  Left Foot: {(leftFoot != null ? leftFoot.name : "NOT FOUND")}\n" +
                      $"  Right Upper Leg: {(rightUpperLeg != null ? rightUpperLeg.name : "NOT FOUND")}\n" +
                      $"  Right Lower Leg: {(rightLowerLeg != null ? rightLowerLeg.name : "NOT FOUND")}\n" +
                      $"  Right Foot: {(rightFoot != null ? rightFoot.name : "NOT FOUND")}");
        }

        /// <summary>
        /// The offset is multiplied into the current local rotation, so it relies on animation
        /// rewriting these bones every frame; on a bone nothing animates, the rotation would
        /// compound each frame.
        /// </summary>
        private void LateUpdate()
        {
            if (adjustLeftLeg)
            {
                ApplyRotationOffset(leftUpperLeg, leftUpperLegOffset);
                ApplyRotationOffset(leftLowerLeg, leftLowerLegOffset);
                ApplyRotationOffset(leftFoot, leftFootOffset);
            }

            if (adjustRightLeg)
            {
                if (mirrorLeftToRight)
                {
                    // For example, a left offset of (10, 20, -5) reaches the right upper leg as
                    // (10, -20, 5).
                    ApplyRotationOffset(rightUpperLeg, MirrorRotation(leftUpperLegOffset));
                    ApplyRotationOffset(rightLowerLeg, MirrorRotation(leftLowerLegOffset));
                    ApplyRotationOffset(rightFoot, MirrorRotation(leftFootOffset));
                }
                else
                {
                    ApplyRotationOffset(rightUpperLeg, rightUpperLegOffset);
                    ApplyRotationOffset(rightLowerLeg, rightLowerLegOffset);
                    ApplyRotationOffset(rightFoot, rightFootOffset);
                }
            }
        }

        /// <summary>
        /// Right-multiplying rotates about the bone's own axes after its animated rotation; an
        /// offset of (0, 10, 0) turns the bone a further 10 degrees about its local Y.
        /// </summary>
        private void ApplyRotationOffset(Transform bone, Vector3 offset)
        {
            if (bone == null || offset == Vector3.zero)
                return;

            // Apply rotation offset as additive local rotation
            bone.localRotation *= Quaternion.Euler(offset);
        }

        /// <summary>
        /// Keeps the X angle and negates Y and Z, which is how a rotation reflects across the plane
        /// whose normal is the X axis.
        /// </summary>
        private Vector3 MirrorRotation(Vector3 rotation)
        {
            return new Vector3(rotation.x, -rotation.y, -rotation.z);
        }

        // ========================================
        // DEBUG / UTILITY
        // ========================================

        [ContextMenu("Print Current Values")]
        public void PrintCurrentValues()
        {
            // Each offset is written as a Vector3 assignment line, so the logged text reads like
            // C# source.
            string output = "=== BONE ROTATION OFFSET VALUES ===\n";

            output += "\n// Left Leg\n";
            output += $"leftUpperLegOffset = new Vector3({leftUpperLegOffset.x}f, {leftUpperLegOffset.y}f, {leftUpperLegOffset.z}f);\n";
            output += $"leftLowerLegOffset = new Vector3({leftLowerLegOffset.x}f, {leftLowerLegOffset.y}f, {leftLowerLegOffset.z}f);\n";
            output += $"leftFootOffset = new Vector3({leftFootOffset.x}f, {leftFootOffset.y}f, {leftFootOffset.z}f);\n";

            if (!mirrorLeftToRight)
            {
                output += "\n// Right Leg\n";
                output += $"rightUpperLegOffset = new Vector3({rightUpperLegOffset.x}f, {rightUpperLegOffset.y}f, {rightUpperLegOffset.z}f);\n";
                output += $"rightLowerLegOffset = new Vector3({rightLowerLegOffset.x}f, {rightLowerLegOffset.y}f, {rightLowerLegOffset.z}f);\n";
                output += $"rightFootOffset = new Vector3({rightFootOffset.x}f, {rightFootOffset.y}f, {rightFootOffset.z}f);\n";
            }
            else
            {
                // In mirror mode only this header is written, because the right values come from
                // the left fields.
                output += "\n// Right Leg (Mirrored from Left)\n";
            }

            Debug.Log(output);
        }

        [ContextMenu("Reset All Offsets")]
        public void ResetAllOffsets()
        {
            // Only the stored fields change; a bone already offset this frame keeps that pose
            // until the Animator poses it again.
            leftUpperLegOffset = Vector3.zero;
            leftLowerLegOffset = Vector3.zero;
            leftFootOffset = Vector3.zero;
            rightUpperLegOffset = Vector3.zero;
            rightLowerLegOffset = Vector3.zero;
            rightFootOffset = Vector3.zero;

            Debug.Log("[BoneRotationAdjuster] All offsets reset to zero");
        }

        private void OnDrawGizmos()
        {
            // Outside play mode the bone fields have not been cached, so nothing would be drawn.
            if (!showBoneGizmos || !Application.isPlaying)
                return;

            // Draw left leg bones
            Gizmos.color = Color.blue;
            // Blue and red mark the upper legs; cyan and magenta mark the lower legs and feet.
            DrawBoneGizmo(leftUpperLeg);

            Gizmos.color = Color.cyan;
            DrawBoneGizmo(leftLowerLeg);
            DrawBoneGizmo(leftFoot);

            // Draw right leg bones
            Gizmos.color = Color.red;
            DrawBoneGizmo(rightUpperLeg);

            Gizmos.color = Color.magenta;
            DrawBoneGizmo(rightLowerLeg);
            DrawBoneGizmo(rightFoot);
        }

        private void DrawBoneGizmo(Transform bone)
        {
            if (bone == null)
                return;

            Gizmos.DrawWireSphere(bone.position, gizmoSize);
            // With the default gizmoSize of 0.05, the ray along the bone's forward axis is 0.15
            // units long.
            Gizmos.DrawRay(bone.position, bone.forward * gizmoSize * 3f);
        }
    }
}

/*
 * Switches a humanoid enemy between Animator-driven motion and a physics ragdoll, then blends it
 * back into a get-up animation. Unless enabledAtStart is set, Awake records joint and rigidbody
 * settings into PhysicsStorage and strips joints and rigidbodies from every part but the root.
 * EnableRagdoll rebuilds those components from the record by index, DisableRagdoll destroys them
 * again, and the Ragdolled setter chooses between the two. When a ragdoll ends, BlendToAnim and
 * LateUpdate fade the stored ragdoll pose into the animation, and TransitioningToAnimation then
 * returns to the animated state. ragdollRigidbodies and ragdollRigidbodiesGOs are parallel arrays
 * that the severing, force and layer code edit in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Needs an Animator on the same GameObject, because Awake reads humanoid bones from it at once.
/// The Rigidbody found there is treated as the root: it is kept and made kinematic rather than
/// destroyed.
/// </summary>
public class Ragdoll : MonoBehaviour
{
    /// <summary>
    /// Seconds, counted in scaled frame time, that SetColliderLayersToRagdoll waits before moving
    /// still-ragdolled parts from colliderLayersWhenRagdoll to colliderLayersWhenRagdollAfterTime.
    /// </summary>
    public const float PostRagdollLayerChangeTime = 2;

    /// <summary>
    /// Pose snapshot of one ragdoll bone. The Ragdolled setter fills the stored world position and
    /// rotation when the ragdoll ends, and LateUpdate blends the animated bone toward them.
    /// </summary>
    public class BodyPart
    {
        public Transform transform;
        public Vector3 storedPosition;
        public Quaternion storedRotation;
    }

    /// <summary>
    /// ApplyForceOverFrames repeats the same force on every part for this many rendered frames, so
    /// one call adds the force three times.
    /// </summary>
    private const int NumForceFrames = 3;


    /// <summary>
    /// May include the root Rigidbody on this GameObject. EnableRagdoll replaces entries with
    /// rebuilt components, and an entry is set to null once its part is severed. Each index matches
    /// ragdollRigidbodiesGOs and is the index passed to PhysicsStorage when that part is rebuilt.
    /// </summary>
    public Rigidbody[] ragdollRigidbodies;
    /// <summary>
    /// Applied once in Awake to each listed rigidbody that exists at that time. Any PhysicsStorage
    /// record is taken after this multiplication.
    /// </summary>
    public float massMultiplier = 1f;
    /// <summary>
    /// When false, Awake destroys joints and rigidbodies on all parts but the root. When true,
    /// Awake keeps them and calls EnableRagdoll.
    /// </summary>
    public bool enabledAtStart = false;
    /// <summary>
    /// Read only by IgnoreCollision, which pairs each enabled collider here with each enabled
    /// collider on a ragdoll part.
    /// </summary>
    public Collider[] ignoreCollisionWithColliders;
    /// <summary>
    /// EnableRagdoll switches these on and DisableRagdoll switches them off; null entries are
    /// skipped.
    /// </summary>
    public Collider[] enableCollidersOnRagdoll;
    /// <summary>
    /// Set in Awake on each non-root rigidbody. EnableRagdoll and severing overwrite it with
    /// Interpolate.
    /// </summary>
    public RigidbodyInterpolation interpolateation = RigidbodyInterpolation.None;

    /// <summary>
    /// Seconds SetStatic waits before freezing the rigidbodies it is given.
    /// </summary>
    public float timeUntilStatic = 10;
    public bool becomeStatic = false;
    /// <summary>
    /// When true, SetStatic also disables each frozen part's collider; the layer change happens
    /// either way.
    /// </summary>
    public bool noCollisionWhenStatic = true;
    /// <summary>
    /// Gates the ragdoll, after-time and normal layer changes. SetStatic applies
    /// colliderLayersWhenStatic regardless of this flag.
    /// </summary>
    public bool changeLayers = false;
    /// <summary>
    /// Each layer name is resolved with LayerMask.NameToLayer at the time it is applied, so a name
    /// missing from the project settings resolves to -1.
    /// </summary>
    public string colliderLayersWhenNormal = "Enemy";
    public string colliderLayersWhenRagdoll = "Default";
    public string colliderLayersWhenRagdollAfterTime = "VoxelObjectIgnoreOthers";
    public string colliderLayersWhenStatic = "DeadBody";
    public string colliderLayersWhenNoEnvironment = "EnemyNoEnvironment";

    [NonSerialized]
    public bool allowLayerChange = true;


    /// <summary>
    /// Found among the children in Awake, and every one is switched off there.
    /// </summary>
    private PhysicsJerkFix[] physicsJerkFixes;
    private Enemy thisEnemy;
    private Animator thisAnimator;
    private Rigidbody thisRigidbody;
    /// <summary>
    /// Transforms of ragdoll parts already cut off by SeverRagdollFromPoint, including parts cut
    /// along with a parent. A repeated cut at any of them returns null.
    /// </summary>
    private List<Transform> partsSevered = new List<Transform>(12);

    // Cache these, because the animator still calculates them even when it's disabled. Waste of CPU resources!
    private Transform leftFoot;
    private Transform rightFoot;
    private Transform head;
    private Transform hips;

    public enum RagdollState
    {
        animated,       // Mecanim is fully in control
        ragdolled,      // Mecanim turned off; physics controls the ragdoll
        blendToAnim,    // Mecanim in control, but LateUpdate() is used to partially blend in the last ragdolled pose
        animatingGetUp  // animation playing to get up
    }
    /// <summary>
    /// Coroutines check this value so they can abandon their work once the phase has moved on.
    /// </summary>
    public RagdollState state = RagdollState.animated;


    /// <summary>
    /// Seconds over which LateUpdate fades the stored ragdoll pose out, starting after
    /// mecanimToGetUpTransitionTime has passed.
    /// </summary>
    private float ragdollToMecanimBlendTime = 0.75f;
    /// <summary>
    /// Seconds after ragdollingEndTime during which LateUpdate keeps the full ragdoll pose and
    /// re-aligns the root every frame.
    /// </summary>
    private float mecanimToGetUpTransitionTime = 0.5f;

    /// <summary>
    /// The setter writes this just before starting BlendToAnim, which is what puts LateUpdate into
    /// its blending branch.
    /// </summary>
    private float ragdollingEndTime = -100;  // Timestamp for when we stopped being ragdolled

    /// <summary>
    /// World positions captured when the ragdoll ends. The hips are used to re-align the root, and
    /// the head and feet midpoint are used for the facing correction in LateUpdate.
    /// </summary>
    private Vector3 ragdolledHipPosition, ragdolledHeadPosition, ragdolledFeetPosition;

    private List<BodyPart> bodyParts = new List<BodyPart>();

    private static bool HasStoredPhysics = false;

    /// <summary>
    /// True for every state except animated, so it stays true through blending and the get-up.
    /// Setting it true enables physics from any state; setting it false only acts while fully
    /// ragdolled.
    /// </summary>
    public bool Ragdolled
    {
        get
        {
            return state != RagdollState.animated;
        }

        set
        {
            if (value)
            {
                EnableRagdoll();

                state = RagdollState.ragdolled;   // If we're ragdolling, mode should be 'Ragdolled'
            }
            else
            {
                if (state == RagdollState.ragdolled)   // Only blend back when actually ragdolled. Without it, it would blend from mecanim -> mecanim
                {
                    // Without head and hips the pose cannot be blended back, so an Enemy on this
                    // GameObject is killed instead and the body stays ragdolled.
                    if (head != null && hips != null)
                    {
                        // Snapshot every part's world pose before its rigidbody is destroyed, so
                        // LateUpdate can start the blend from exactly this pose.
                        foreach (BodyPart bodyPart in bodyParts)
                        {
                            if (bodyPart.transform)
                            {
                                bodyPart.storedRotation = bodyPart.transform.rotation;
                                bodyPart.storedPosition = bodyPart.transform.position;
                            }
                        }

                        // Midpoint of the feet: for example, feet at x = 0 and x = 0.4 give x =
                        // 0.2.
                        ragdolledFeetPosition = 0.5f * (leftFoot.position + rightFoot.position);
                        ragdolledHeadPosition = head.position;
                        ragdolledHipPosition = hips.position;

                        // Set the height of my root transform to be the same as the ragdolled model's hips
                        Vector3 newRootPosition = transform.position;
                        newRootPosition.y = ragdolledHipPosition.y;
                        transform.position = newRootPosition;

                        // Destroys the limb rigidbodies and joints and turns the Animator back on;
                        // the snapshot above already holds the pose.
                        DisableRagdoll();

                        // This timestamp is the start of both blending phases that LateUpdate
                        // times.
                        ragdollingEndTime = Time.time;

                        // Started by name so that StopCoroutine("BlendToAnim") in EnableRagdoll
                        // can cancel it if the body is ragdolled again.
                        StartCoroutine("BlendToAnim");
                    }
                    else if (thisEnemy)
                    {
                        thisEnemy.Kill();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Starts the blend from the ragdolled pose to the get up animation.
    /// State machine: 1.Ragdolled 2.BlendToAnim 3.Mecanim
    /// </summary>
    IEnumerator BlendToAnim()
    {
        // From here on, LateUpdate does the per-frame blending.
        state = RagdollState.blendToAnim;

        // Keeps only the yaw of the root so the get-up starts upright. For example, forward (0.6,
        // 0.8, 0) flattens to (0.6, 0, 0) and normalizes to (1, 0, 0).
        Vector3 ragdolledDirection = transform.forward;
        ragdolledDirection.y = 0;
        ragdolledDirection.Normalize();
        transform.rotation = Quaternion.LookRotation(ragdolledDirection, Vector3.up);

        // A hips up axis with negative y is read as lying on the back; otherwise the belly
        // animation plays. Both the trigger and an immediate Play are issued.
        if(thisAnimator.GetBoneTransform(HumanBodyBones.Hips).up.y < 0)
        {
            thisAnimator.SetTrigger("GetUpFromBack");
            thisAnimator.Play("GetUpFromBack");
        }
        else
        {
            thisAnimator.SetTrigger("GetUpFromBelly");
            thisAnimator.Play("GetUpFromBelly");
        }
        // Resumes after the current frame has rendered, then makes sure the Animator is running.
        yield return new WaitForEndOfFrame();

        thisAnimator.enabled = true;
    }

    /// <summary>
    /// Has the same effect as setting Ragdolled to true.
    /// </summary>
    public void ForceRagdoll()
    {
        EnableRagdoll();

        state = RagdollState.ragdolled;   // If we're ragdolling, mode should be 'Ragdolled'
    }


    /// <summary>
    /// True while the ragdoll physics components are built, that is between EnableRagdoll and
    /// DisableRagdoll, regardless of state.
    /// </summary>
    public bool IsEnabled
    {
        get
        {
            return isEnabled;
        }
    }

    /// <summary>
    /// The order of steps matters here. Masses are scaled before settings are recorded, and
    /// components are destroyed only after they have been recorded.
    /// </summary>
    private void Awake()
    {
        thisRigidbody = GetComponent<Rigidbody>();

        thisAnimator = GetComponent<Animator>();

        thisEnemy = GetComponent<Enemy>();

        leftFoot = thisAnimator.GetBoneTransform(HumanBodyBones.LeftFoot);
        rightFoot = thisAnimator.GetBoneTransform(HumanBodyBones.RightFoot);
        head = thisAnimator.GetBoneTransform(HumanBodyBones.Head);
        hips = thisAnimator.GetBoneTransform(HumanBodyBones.Hips);

        physicsJerkFixes = GetComponentsInChildren<PhysicsJerkFix>();

        int n = ragdollRigidbodies.Length;

        for (int i = 0; i < n; ++i)
        {
            ragdollRigidbodies[i].mass *= massMultiplier;

            if (ragdollRigidbodies[i] != thisRigidbody)
            {
                ragdollRigidbodies[i].interpolation = interpolateation;
            }
        }

        // Keeps the GameObjects so that parts can be found again after their Rigidbody components
        // are destroyed.
        ragdollRigidbodiesGOs = new GameObject[n];
        for (int i = 0; i < n; ++i)
        {
            Rigidbody rbody = ragdollRigidbodies[i];

            BodyPart bodyPart = new BodyPart();
            bodyPart.transform = rbody.transform;
            bodyParts.Add(bodyPart);

            ragdollRigidbodiesGOs[i] = rbody.gameObject;

            // Only the first Ragdoll instance to run Awake records settings, entry by entry, with
            // the root skipped. A part without a CharacterJoint still adds one joint call through
            // AddEmptyCharacterJointSettings, so each recorded part adds one joint call and one
            // rigidbody call.
            if (!HasStoredPhysics && thisRigidbody != rbody)
            {
                var joint = rbody.GetComponent<CharacterJoint>();
                if (joint)
                {
                    PhysicsStorage.CopyCharacterJointSettings(joint);
                }
                else
                {
                    PhysicsStorage.AddEmptyCharacterJointSettings();
                }
                PhysicsStorage.CopyRigidbodySettings(rbody);
            }

            // isEnabled is still false here, so this branch depends only on enabledAtStart.
            // Destroy takes effect at the end of the frame.
            if (!isEnabled && !enabledAtStart)
            {
                if (rbody != thisRigidbody)
                {
                    Destroy(rbody.GetComponent<CharacterJoint>());
                    Destroy(rbody);
                }
            }
        }
        HasStoredPhysics = true;

        {
            // PhysicsJerkFix components are switched off here.
            for (int i = 0, l=physicsJerkFixes.Length; i < l; ++i)
            {
                physicsJerkFixes[i].enabled = false;
            }
        }

        // With enabledAtStart false, isEnabled is still false, so DisableRagdoll returns at its
        // guard.
        if (enabledAtStart)
        {
            EnableRagdoll();
        }
        else
        {
            DisableRagdoll();
        }

    }

    /// <summary>
    /// If the ragdoll is in the mecanim->ragdoll->mecanim mode, this will do the blending back to mecanim. 
    /// Handle the blending from point of contact with floor, to congruence with the Mecanim animation.
    /// State machine: 1.Ragdolled 2.BlendToAnim 3.Mecanim
    /// </summary>
    void LateUpdate()
    {
        if (state == RagdollState.blendToAnim)   // Mecanim in control, but LateUpdate() is used to partially blend in the last ragdolled pose
        {
            // Phase one, the first mecanimToGetUpTransitionTime seconds: the full ragdoll pose is
            // still shown, and the root moves each frame so the animated hips land on the
            // ragdolled hips.
            if (Time.time <= ragdollingEndTime + mecanimToGetUpTransitionTime)
            {
                // Move the root so the animated hips line up with the ragdolled hips, keeping it on the nearest ground below
                Vector3 hipOffset = ragdolledHipPosition - hips.position;
                Vector3 newRootPosition = transform.position + hipOffset;

                // Ground snap: among hits below the new root that are not part of this body, take
                // the one whose height is nearest the start, if within 1 unit. For example, start
                // y = 2.3 with hits at 2.0 and 0.0 gives distances 0.3 and 2.3, so y becomes 2.0.
                // With no hit nearer than 1, y stays as it is.
                RaycastHit[] hits = Physics.RaycastAll(new Ray(newRootPosition, Vector3.down));
                float startHeight = newRootPosition.y;
                float closestDistance = 1f;
                foreach (RaycastHit hit in hits)
                {
                    if (!hit.transform.IsChildOf(transform))
                    {
                        float distance = Mathf.Abs(hit.point.y - startHeight);
                        if (closestDistance > distance)
                        {
                            newRootPosition.y = hit.point.y;
                            closestDistance = distance;
                        }
                    }
                }
                transform.position = newRootPosition;

                // Blending back from ragdoll to animation can get jerky when the ragdoll feet are spread (e.g when you stand on the ragdoll's while its laying on its back).
                // We fix this by rotating around the hips so the feet line up to the same position as before the were ragdolled.

                // Direction vectors from the feet to the head
                Vector3 ragdolledFeetVector = ragdolledHeadPosition - ragdolledFeetPosition;
                // Both direction vectors are flattened, so the rotation between them turns about
                // the vertical axis.
                ragdolledFeetVector.y = 0;

                Vector3 animatedFeetPosition = 0.5f * (leftFoot.position + rightFoot.position);
                Vector3 animatedHeadVector = head.position - animatedFeetPosition;
                animatedHeadVector.y = 0;

                // Applied on top of the current rotation in every frame of phase one.
                transform.rotation *= Quaternion.FromToRotation(animatedHeadVector.normalized, ragdolledFeetVector.normalized);
            }

            // Phase two weight: 1 until the transition time ends, then falling to 0 over
            // ragdollToMecanimBlendTime. With 0.5 and 0.75 it is 1 at 0.5 s after the ragdoll
            // ended, 0.5 at 0.875 s, and 0 at 1.25 s.
            float ragdollBlendAmount = 1.0f - (Time.time - ragdollingEndTime - mecanimToGetUpTransitionTime) / ragdollToMecanimBlendTime;
            ragdollBlendAmount = Mathf.Clamp01(ragdollBlendAmount);

            // In LateUpdate(), Mecanim has already updated the body pose according to the animations.
            // To enable smooth transitioning from a ragdolled state to animation, we lerp the position of the hips 
            // and slerp all the rotations towards the ragdolled pose.
            foreach (BodyPart bodyPart in bodyParts)
            {
                // The root is skipped because it was positioned above. Only the hips get their
                // position blended; other bones follow through their rotations.
                if (bodyPart.transform != transform && bodyPart.transform != null)
                {
                    if (bodyPart.transform == hips)
                    {
                        bodyPart.transform.position = Vector3.Lerp(bodyPart.transform.position, bodyPart.storedPosition, ragdollBlendAmount);
                    }
                    bodyPart.transform.rotation = Quaternion.Slerp(bodyPart.transform.rotation, bodyPart.storedRotation, ragdollBlendAmount);
                }
            }

            // If the ragdoll blend amount has decreased to zero, move to animated state
            if (ragdollBlendAmount <= 0)
            {
                ragdollBlendAmount = 0;
                state = RagdollState.animatingGetUp;
                StartCoroutine(TransitioningToAnimation(0.5f));
            }
        }
    }

    /// <summary>
    /// Skips the switch if the state changed during the wait, for example because the body was
    /// ragdolled again. Layers are therefore reset to normal only from the get-up.
    /// </summary>
    IEnumerator TransitioningToAnimation(float time)
    {
        yield return new WaitForSeconds(time);
        if (state == RagdollState.animatingGetUp)
        {
            state = RagdollState.animated;
            SetColliderLayersToNormal();
        }
    }

    /// <summary>
    /// Guarded against running twice, this stops any blend, hands the bones from the Animator to
    /// physics, and rebuilds each part's rigidbody and joint from PhysicsStorage by index.
    /// </summary>
    [ContextMenu("Enable Ragdoll")]
    void EnableRagdoll()
    {
        if (isEnabled)
            return;

        isEnabled = true;

        StopCoroutine("BlendToAnim");

        thisAnimator.enabled = false;
        thisAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

        for (int i = 0, l = enableCollidersOnRagdoll.Length; i < l; ++i)
        {
            if (enableCollidersOnRagdoll[i])
                enableCollidersOnRagdoll[i].enabled = true;
        }
        
        // Severed entries are null and are skipped. The last entry keeps whatever Rigidbody
        // reference it already has.
        int numRBodies = ragdollRigidbodiesGOs.Length;
        for (int i = 0; i < numRBodies-1; ++i)     // Don't do last cause thats the base
        {
            if (ragdollRigidbodiesGOs[i] == null)
                continue;

            Rigidbody rbody = ragdollRigidbodiesGOs[i].GetComponent<Rigidbody>();

            if (rbody == null)
            {
                rbody = PhysicsStorage.AddStoredRigidbody(i, ragdollRigidbodiesGOs[i]);
                rbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
            }

            ragdollRigidbodies[i] = rbody;

            // An impacter is added on every enable and removed again in DisableRagdoll.
            var impacter = ragdollRigidbodiesGOs[i].AddComponent<EnemyKnockedDownImpacter>();
            impacter.enemy = thisEnemy;
        }

        // Set the bones to ragdoll
        int numRbs = ragdollRigidbodies.Length;
        for (int i = 0; i < numRbs; ++i)
        {
            Rigidbody rbody = ragdollRigidbodies[i];

            if (rbody == null)
                continue;

            // The joint result is checked, so a part may end up without a joint.
            if (rbody != thisRigidbody)
            {
                CharacterJoint characterJoint = PhysicsStorage.AddStoredCharacterJoint(i, rbody.gameObject);
                
                if(characterJoint)
                    characterJoint.enablePreprocessing = false;
            }

            rbody.isKinematic = false;

            if (rbody != thisRigidbody)
            {
                // One coroutine is started per non-root part, and each run relabels every part.
                StartCoroutine(SetColliderLayersToRagdoll());
                
                ragdollRigidbodies[i].interpolation = RigidbodyInterpolation.Interpolate;
            }

            rbody.constraints = RigidbodyConstraints.None;

            // Voxel parts get their own physics and leave the hierarchy; DisableRagdoll re-parents
            // them and restores their local position.
            VoxelObject vo = rbody.GetComponent<VoxelObject>();
            if (vo)
            {
                vo.AddPhysics();
                vo.transform.parent = null;
            }

            ragdollRigidbodies[i].WakeUp();
        }
    }

    /// <summary>
    /// Non-root parts lose impacter, joint and rigidbody, and the root becomes kinematic. The array
    /// keeps references to the destroyed components, which Unity's null check reports as null
    /// afterwards. EnableRagdoll rebuilds them from ragdollRigidbodiesGOs.
    /// </summary>
    [ContextMenu("Disable Ragdoll")]
    void DisableRagdoll()
    {
        if (!isEnabled)
            return;

        isEnabled = false;

        for (int i = 0, l = enableCollidersOnRagdoll.Length; i < l; ++i)
        {
            if (enableCollidersOnRagdoll[i])
                enableCollidersOnRagdoll[i].enabled = false;
        }

        // Set the bones to kinematic so that physics don't affect them
        int numRbs = ragdollRigidbodies.Length;
        for (int i = 0; i < numRbs; ++i)
        {
            Rigidbody rbody = ragdollRigidbodies[i];

            if (rbody == null)
                continue;

            if (rbody != thisRigidbody)
            {
                VoxelObject vo = rbody.GetComponent<VoxelObject>();
                if (vo)
                {
                    vo.transform.parent = vo.ragdollParent;
                    vo.transform.localPosition = vo.ragdollParentLocalPos;
                }

                Destroy(rbody.GetComponent<EnemyKnockedDownImpacter>());
                Destroy(rbody.GetComponent<CharacterJoint>());
                Destroy(rbody);
            }
            else
            {
                rbody.isKinematic = true;
            }

        }

        // CullUpdateTransforms lets the Animator skip transform writes while its renderers are not
        // visible.
        thisAnimator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
        thisAnimator.enabled = true;
    }

    public void DisconnectAllChildren()
    {
    }
    
    /// <summary>
    /// Guard used by EnableRagdoll and DisableRagdoll so each runs only on a real change; exposed
    /// through IsEnabled.
    /// </summary>
    private bool isEnabled = false;

    /// <summary>
    /// Relabels non-root parts and their voxel extra objects in two steps. They go to the ragdoll
    /// layer at once, then after PostRagdollLayerChangeTime to the after-time layer, but only if
    /// the body is still ragdolled. With changeLayers false, only the wait runs.
    /// </summary>
    IEnumerator SetColliderLayersToRagdoll()
    {
        int colliderLayersWhenRagdollI = LayerMask.NameToLayer(colliderLayersWhenRagdoll);
        int colliderLayersWhenRagdollAfterTimeI = LayerMask.NameToLayer(colliderLayersWhenRagdollAfterTime);

        {
            int numRbs = ragdollRigidbodies.Length;
            for (int i = 0; i < numRbs; ++i)
            {
                Rigidbody rbody = ragdollRigidbodies[i];

                if (rbody == null)
                    continue;

                if (rbody != thisRigidbody && changeLayers)
                {
                    var vo = rbody.GetComponent<VoxelObject>();
                    rbody.gameObject.layer = colliderLayersWhenRagdollI;
                    if (vo && vo.extraObjectInstances != null)
                    {
                        int extraObjectsCount = vo.extraObjectInstances.Count;
                        for(int j = 0; j < extraObjectsCount; ++j)
                        {
                            if (vo.extraObjectInstances[j])
                            {
                                VoxelObject eoVO = vo.extraObjectInstances[j].GetComponent<VoxelObject>();
                                if (eoVO)
                                {
                                    eoVO.gameObject.layer = colliderLayersWhenRagdollI;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Counts down in scaled frame time, so while timeScale is 0 the first layer stays in
        // place.
        float t = PostRagdollLayerChangeTime;
        while (t > 0)
        {
            yield return null;
            t -= Time.deltaTime;
        }

        if (state == RagdollState.ragdolled)
        {
            int numRbs = ragdollRigidbodies.Length;
            for (int i = 0; i < numRbs; ++i)
            {
                Rigidbody rbody = ragdollRigidbodies[i];

                if (rbody == null)
                    continue;

                if (rbody != thisRigidbody && changeLayers)
                {
                    rbody.gameObject.layer = colliderLayersWhenRagdollAfterTimeI;
                    var vo = rbody.GetComponent<VoxelObject>();
                    if (vo && vo.extraObjectInstances != null)
                    {
                        int extraObjectsCount = vo.extraObjectInstances.Count;
                        for (int j = 0; j < extraObjectsCount; ++j)
                        {
                            if (vo.extraObjectInstances[j])
                            {
                                VoxelObject eoVO = vo.extraObjectInstances[j].GetComponent<VoxelObject>();
                                if (eoVO)
                                {
                                    eoVO.gameObject.layer = colliderLayersWhenRagdollAfterTimeI;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called when the get-up finishes. Restores the normal layer on each unsevered GameObject
    /// except the last entry, along with its voxel extra objects.
    /// </summary>
    void SetColliderLayersToNormal()
    {
        if (changeLayers)
        {
            int colliderLayersI = LayerMask.NameToLayer(colliderLayersWhenNormal);
            int n = ragdollRigidbodiesGOs.Length;
            for (int i = 0; i < n - 1; ++i)
            {
                if (ragdollRigidbodiesGOs[i] != null)
                {
                    ragdollRigidbodiesGOs[i].layer = colliderLayersI;
                    var vo = ragdollRigidbodiesGOs[i].GetComponent<VoxelObject>();
                    if (vo && vo.extraObjectInstances != null)
                    {
                        for (int extraObjectsCount = vo.extraObjectInstances.Count, k=0; k < extraObjectsCount; ++k)
                        {
                            if (vo.extraObjectInstances[k])
                            {
                                VoxelObject eoVO = vo.extraObjectInstances[k].GetComponent<VoxelObject>();
                                if (eoVO)
                                {
                                    eoVO.gameObject.layer = colliderLayersI;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Severed parts and disabled colliders on either side are skipped. Each remaining part must
    /// carry a Collider, since its enabled flag is read directly.
    /// </summary>
    private void IgnoreCollision()
    {
        for (int i = 0; i < ignoreCollisionWithColliders.Length; ++i)
        {
            for (int j = 0; j < ragdollRigidbodies.Length; ++j)
            {
                if (ragdollRigidbodies[j] == null)
                {
                    continue;
                }
                Collider c = ragdollRigidbodies[j].GetComponent<Collider>();
                if (!c.enabled)
                    continue;

                if (!ignoreCollisionWithColliders[i].enabled)
                    continue;

                Physics.IgnoreCollision(ignoreCollisionWithColliders[i], c);
            }
        }
    }

    /// <summary>
    /// Does nothing unless the ragdoll physics exist; otherwise the force runs in its own
    /// coroutine.
    /// </summary>
    public void ApplyForceToRagdoll(Vector3 force, Vector3 forceAtPosition, float atPositionWeight)
    {
        if (!IsEnabled)
            return;
        StartCoroutine(ApplyForceOverFrames(force, forceAtPosition, atPositionWeight));
    }

    /// <summary>
    /// Each frame pushes every remaining part, splitting the force by atPositionWeight. With 0.25,
    /// three quarters goes through the centre of mass and one quarter at forceAtPosition. The
    /// weight is not clamped: at 1.5, only the at-position push runs, scaled by 1.5.
    /// </summary>
    private IEnumerator ApplyForceOverFrames(Vector3 force, Vector3 forceAtPosition, float atPositionWeight)
    {
        for (int i = 0; i < NumForceFrames; ++i)
        {
            int numRbs = ragdollRigidbodies.Length;
            for (int j = 0; j < numRbs; ++j)
            {
                if (ragdollRigidbodies[j] == null)
                    continue;

                if(atPositionWeight < 1f)
                    ragdollRigidbodies[j].AddForce(force * (1f - atPositionWeight));
                if(atPositionWeight > 0f)
                    ragdollRigidbodies[j].AddForceAtPosition(force * atPositionWeight, forceAtPosition);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Cuts point and every ragdoll part under it loose as free physics and returns point's
    /// Rigidbody, or null if point was already cut. Severed parts are nulled in both arrays, so the
    /// enable, disable, force and layer code leave them alone afterwards.
    /// </summary>
    public Rigidbody SeverRagdollFromPoint(Transform point)
    {
        if (partsSevered.Contains(point))
            return null;

        Transform[] childTransforms = point.GetComponentsInChildren<Transform>();
        int transformsNum = childTransforms.Length;
        int numRagdollObjects = ragdollRigidbodiesGOs.Length;

        bool[] rigidbodiesSevered = new bool[numRagdollObjects];

        // First pass: match each transform under point, point included, to its part entry, make
        // sure it has a non-kinematic rigidbody, and clear its GameObject entry. The break stops
        // at the first match for that transform.
        for (int i = 0; i < transformsNum; ++i)
        {
            for (int j = 0; j < numRagdollObjects; ++j)
            {
                if(ragdollRigidbodiesGOs[j] && ragdollRigidbodiesGOs[j].transform == childTransforms[i])
                {
                    rigidbodiesSevered[j] = true;
                    partsSevered.Add(childTransforms[i].transform);
                    Rigidbody rbody = ragdollRigidbodiesGOs[j].GetComponent<Rigidbody>();
                    if (!rbody)
                    {
                        rbody = PhysicsStorage.AddStoredRigidbody(j, ragdollRigidbodiesGOs[j]);
                    }
                    ragdollRigidbodies[j] = rbody;
                    rbody.isKinematic = false;
                    rbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
                    rbody.constraints = RigidbodyConstraints.None;
                    if (changeLayers)
                    {
                        rbody.gameObject.layer = LayerMask.NameToLayer(colliderLayersWhenRagdoll);
                        var vo = rbody.GetComponent<VoxelObject>();
                        if (vo && vo.extraObjectInstances != null)
                        {
                            for (int extraObjectsCount = vo.extraObjectInstances.Count, l = 0; l < extraObjectsCount; ++l)
                            {
                                if (vo.extraObjectInstances[l])
                                {
                                    VoxelObject eoVO = vo.extraObjectInstances[l].GetComponent<VoxelObject>();
                                    if (eoVO)
                                    {
                                        eoVO.gameObject.layer = LayerMask.NameToLayer(colliderLayersWhenRagdoll);
                                    }
                                }
                            }
                        }
                    }
                    if (rbody != thisRigidbody)
                    {
                        rbody.interpolation = RigidbodyInterpolation.Interpolate;
                    }
                    ragdollRigidbodiesGOs[j] = null;
                    break;
                }
            }
        }

        // Second pass, run after every severed part has its rigidbody. Joints are rebuilt for all
        // parts but the root and point itself, so point gets no joint while the parts below it get
        // theirs back.
        for(int i = 0; i < numRagdollObjects; ++i)
        {
            if (rigidbodiesSevered[i])
            {
                Rigidbody rbody = ragdollRigidbodies[i];
                if(rbody != thisRigidbody && point != ragdollRigidbodies[i].transform)
                {
                    CharacterJoint joint = PhysicsStorage.AddStoredCharacterJoint(i, rbody.gameObject);

                    joint.enablePreprocessing = false;
                }

                VoxelObject vo = rbody.GetComponent<VoxelObject>();
                if (vo)
                {
                    vo.AddPhysics();
                }

                rbody.WakeUp();
                // Each severed part is unparented, and its entry is cleared so this Ragdoll no
                // longer drives it.
                rbody.transform.parent = null;
                ragdollRigidbodies[i] = null;
            }
        }

        
        // point is unparented as well, which also covers a point that is not itself a ragdoll
        // part.
        point.parent = null;
        return point.GetComponent<Rigidbody>();
    }


    /// <summary>
    /// After timeUntilStatic seconds, if the ragdoll physics still exist, freezes each given
    /// rigidbody and moves its collider to colliderLayersWhenStatic. The collider is disabled too
    /// when noCollisionWhenStatic is set, and null entries are skipped.
    /// </summary>
    IEnumerator SetStatic(Rigidbody[] rigidbodies)
    {
        yield return new WaitForSeconds(timeUntilStatic);
        if (IsEnabled)
        {
            int numRBodies = rigidbodies.Length;
            int staticLayer = LayerMask.NameToLayer(colliderLayersWhenStatic);
            for (int i = 0; i < numRBodies; ++i)
            {
                if (rigidbodies[i] == null)
                    continue;
                rigidbodies[i].isKinematic = true;
                Collider rbodyCollider = rigidbodies[i].GetComponent<Collider>();
                if (rbodyCollider)
                {
                    if (noCollisionWhenStatic)
                    {
                        rbodyCollider.enabled = false;
                    }
                    rbodyCollider.gameObject.layer = staticLayer;
                }
            }
        }
    }

    /// <summary>
    /// Parallel to ragdollRigidbodies by index and filled in Awake. It is kept across enable and
    /// disable so parts can be rebuilt, and severed parts are set to null.
    /// </summary>
    private GameObject[] ragdollRigidbodiesGOs;
}

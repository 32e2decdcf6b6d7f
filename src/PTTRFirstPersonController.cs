/*
 * Drives a first-person CharacterController on each unpaused frame. Update reads jump and crouch
 * input, eases the capsule height and head joint between standing and crouched, and handles
 * ceiling bumps and landings before calling UpdateMovement. UpdateMovement turns input into a
 * velocity in m_MoveDir, which persists across frames so gravity and jump speed build up, and
 * moves either through the controller or, in debug free-camera mode, by a plain translate. After
 * each move the step cycle advances to time footsteps, and the camera gets head and jump bob.
 * Footstep, jump and landing sounds pick their clip by the SoundSurface found under a foot.
 */
using UnityEngine;
using UnityStandardAssets.Utility;
using Random = UnityEngine.Random;

using Rewired;

[RequireComponent(typeof (CharacterController))]
[RequireComponent(typeof (AudioSource))]
public class PTTRFirstPersonController : MonoBehaviour
{
	private const string SoundFootstepDefault = "FootstepDefault";
	private const string SoundFootstepCarpet = "FootstepCarpet";
	private const string SoundFootstepWood = "FootstepWood";

	private const string SoundFootstepDefaultBlood = "FootstepDefaultBlood";
	private const string SoundFootstepCarpetBlood = "FootstepCarpetBlood";
	private const string SoundFootstepWoodBlood = "FootstepWoodBlood";

	private const string SoundJumpDefault = "JumpDefault";
	private const string SoundJumpCarpet = "JumpCarpet";
	private const string SoundJumpWood = "JumpWood";

	private const string SoundJumpDefaultBlood = "JumpDefaultBlood";
	private const string SoundJumpCarpetBlood = "JumpCarpetBlood";
	private const string SoundJumpWoodBlood = "JumpWoodBlood";

	private const string SoundLandDefault = "LandDefault";
	private const string SoundLandCarpet = "LandCarpet";
	private const string SoundLandWood = "LandWood";

	private const string SoundLandDefaultBlood = "LandDefaultBlood";
	private const string SoundLandCarpetBlood = "LandCarpetBlood";
	private const string SoundLandWoodBlood = "LandWoodBlood";

    /// <summary>
    /// Crouch must be held 0.2 s before the capsule starts lowering, and RecentCrouch stays true
    /// for 0.3 s after release.
    /// </summary>
    const float StartCrouchingAfterTime = 0.2f;
    const float RecentCrouchBufferTime = 0.3f;

    const float CrouchHeightDelta = 0.3f;
    const float NormalHeight = 1.7f;
    /// <summary>
    /// Crouched capsule height is 1.7 - 0.3 = 1.4; the head joint drops by the same 0.3, from 0.6
    /// to 0.3.
    /// </summary>
    const float CrouchHeight = (NormalHeight - CrouchHeightDelta);

    const float HeadJointNormalHeight = 0.6f;
    const float HeadJointCrouchHeight = (HeadJointNormalHeight - CrouchHeightDelta);

    /// <summary>
    /// standAmount changes by 3 per second, so a full crouch or stand takes about a third of a
    /// second.
    /// </summary>
    const float CrouchSpeed = 3f;
    const float CrouchSpeedRecip = 1f / CrouchSpeed;

	[SerializeField] private bool m_IsWalking;
	[SerializeField] private float m_WalkSpeed;
	[SerializeField] private float m_RunSpeed;
	[SerializeField] [Range(0f, 1f)] private float m_RunstepLenghten;
	[SerializeField] private float m_JumpSpeed;
	[SerializeField] private float m_StickToGroundForce;
	[SerializeField] private float m_GravityMultiplier;
	[SerializeField] private bool m_UseFovKick;
	[SerializeField] public bool m_UseHeadBob;
	[SerializeField] private FOVKick m_FovKick = new FOVKick();
	[SerializeField] private CurveControlledBob m_HeadBob = new CurveControlledBob();
	[SerializeField] private LerpControlledBob m_JumpBob = new LerpControlledBob();
	[SerializeField] private float m_StepInterval;
	[SerializeField] private AudioClip[] m_FootstepSounds;    // an array of footstep sounds that will be randomly selected from.
	[SerializeField] private AudioClip m_JumpSound;           // the sound played when character leaves the ground.
	[SerializeField] private AudioClip m_LandSound;           // the sound played when character touches back on ground.
	
	private Camera m_Camera;
	private float m_YRotation;
	private Vector2 m_Input;
	private CharacterController m_CharacterController;
	private CollisionFlags m_CollisionFlags;
	private bool m_PreviouslyGrounded;
    /// <summary>
    /// Counts consecutive frames without ground contact; a landing is only handled after more than
    /// one such frame, so a single-frame loss of contact plays no landing sound.
    /// </summary>
    private int numNonGroundedFrames = 0;
	private Vector3 m_OriginalCameraPosition;
	private float m_StepCycle;
	private float m_NextStep;
	private bool m_Jumping;
	private bool m_Crouching;
	private bool leftFootNext = false;

	public Transform leftFoot;
	public Transform rightFoot;
    public Transform headJoint;

	public LayerMask soundSurfaceLayerMask;
	public LayerMask groundingLayerMask;

	static Vector3 Vector3Down = new Vector3(0f, -1f, 0f);

	/// <summary>
	/// Holds a Time.time deadline until which a jump press is still honoured; -10 means no jump is
	/// pending.
	/// </summary>
	private float jumpButtonPressedTime = -10;
    private Vector3 m_MoveDir = Vector3.zero;

    /// <summary>
    /// 1 is fully standing and 0 fully crouched; it drives both the capsule height and the head
    /// joint height.
    /// </summary>
    private float standAmount = 1f;
    /// <summary>
    /// Starts large so the very first crouch press counts as a new press.
    /// </summary>
    private float timeSinceCrouch = 100f;
    private float startedCrouchTime = -5.0f;

    private float speed;

    // Use this for initialization
    private void Start()
    {
        m_CharacterController = GetComponent<CharacterController>();
        m_Camera = Camera.main;
        m_OriginalCameraPosition = m_Camera.transform.localPosition;
        m_FovKick.Setup(m_Camera);
        m_HeadBob.Setup(m_Camera, m_StepInterval);
        m_StepCycle = 0f;
        // With the cycle at zero, the first footstep is due as soon as the cycle moves past zero.
        m_NextStep = m_StepCycle/2f;
        m_Jumping = false;
    }

    // Update is called once per frame
    private void Update()
    {
        if (!GameManager.Paused)
        {
            RotateView();

            // Buffers the jump: a press on the ground stays valid for 2 s and a press in the air
            // for 0.1 s, so a press just before landing still jumps; UpdateMovement consumes it on
            // a grounded frame.
            if (InputSystem.GetButtonDown(InputSystem.ActionJump))
            {
                jumpButtonPressedTime = Time.time + (m_CharacterController.isGrounded ? 2.0f : 0.1f);
            }

            m_Crouching = InputSystem.GetButton(InputSystem.ActionCrouch);

            if (m_Crouching)
            {
                // timeSinceCrouch is reset to zero on every held frame, so it is only positive on
                // the first frame of a press; that frame records the start time used for the 0.2 s
                // delay.
                if (timeSinceCrouch > 0.0f)
                {
                    startedCrouchTime = Time.time;
                }

                timeSinceCrouch = 0.0f;
            }
            else
            {
                // Accumulates time since release for RecentCrouch.
                timeSinceCrouch += TimeScaleManager.UnscaledUnPausedDeltaTime;
            }

            if (m_Crouching && Time.time - startedCrouchTime > StartCrouchingAfterTime && standAmount > 0f)
            {
                standAmount -= Time.deltaTime * CrouchSpeed;
                if (standAmount < 0f)
                {
                    standAmount = 0f;
                }
                // Lowering eases the height: at standAmount 0.5, 1 - (1 - 0.5)^2 = 0.75 gives 1.4
                // + 0.3 × 0.75 = 1.625, while standing back up below is linear in standAmount.
                m_CharacterController.height = Mathf.Lerp(CrouchHeight, NormalHeight, 1f - Mathf.Pow(1f - standAmount, 2f));
                Vector3 v = headJoint.localPosition;
                v.y = Mathf.Lerp(HeadJointCrouchHeight, HeadJointNormalHeight, standAmount);
                headJoint.localPosition = v;
            }
            else if (!m_Crouching && standAmount < 1f)
            {
                standAmount += Time.deltaTime * CrouchSpeed;
                if (standAmount > 1f)
                {
                    standAmount = 1f;
                }
                m_CharacterController.height = Mathf.Lerp(CrouchHeight, NormalHeight, standAmount);
                Vector3 v = headJoint.localPosition;
                v.y = Mathf.Lerp(HeadJointCrouchHeight, HeadJointNormalHeight, standAmount);
                headJoint.localPosition = v;
            }
            
            // When the head hits a ceiling while rising, upward speed is dropped so the jump falls
            // back at once instead of pressing against it.
            if (m_Jumping && (m_CollisionFlags & CollisionFlags.Above) == CollisionFlags.Above && m_MoveDir.y > 0f)
            {
                m_MoveDir.y = 0f;
            }

            if (!DebugManager.FreeCam)
            {
                // Compares against last frame's grounded state and frame count, so it must run
                // before both are updated below; a landing clears the vertical speed built up by
                // gravity and ends the jump.
                if (!m_PreviouslyGrounded && m_CharacterController.isGrounded && numNonGroundedFrames > 1)
                {
                    StartCoroutine(m_JumpBob.DoBobCycle());
                    PlayLandingSound();
                    m_MoveDir.y = 0f;
                    m_Jumping = false;
                }
                // Walking off an edge without jumping zeroes the downward stick force, so the fall
                // starts from rest.
                if (!m_CharacterController.isGrounded && !m_Jumping && m_PreviouslyGrounded)
                {
                    m_MoveDir.y = 0f;
                }
            }
            
            m_PreviouslyGrounded = m_CharacterController.isGrounded;

            if (m_PreviouslyGrounded)
            {
                numNonGroundedFrames = 0;
            }
            else
            {
                numNonGroundedFrames++;
            }

            // Movement runs after the grounding bookkeeping, so a landing this frame already has
            // its vertical speed cleared.
            UpdateMovement();
        }
    }

    public bool IsCrouching()
    {
        return m_Crouching;
    }

    public bool RecentCrouch()
    {
        // True while crouch is held and for 0.3 s after it is released.
        return m_Crouching || timeSinceCrouch < RecentCrouchBufferTime;
    }

    public bool IsJumping()
    {
        return m_Jumping;
    }

    private void PlayLandingSound()
    {		
		// Landing and jump sounds play midway between the feet, but the surface is sampled under
		// the left foot, the default argument.
		SoundSurface.SurfaceType surfaceType = SurfaceTypeUnderFoot();

		if (surfaceType == SoundSurface.SurfaceType.Default)
		{
			JALVIRIOSoundManager.PlayOneShot(SoundLandDefault, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        }
		else if (surfaceType == SoundSurface.SurfaceType.Carpet)
		{
			JALVIRIOSoundManager.PlayOneShot(SoundLandCarpet, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        }
		else
		{
			JALVIRIOSoundManager.PlayOneShot(SoundLandWood, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        }
		
        // Puts the next footstep half a cycle unit ahead, so moving right after landing gives a
        // footstep soon after the landing sound.
        m_NextStep = m_StepCycle + .5f;
    }

    private void UpdateMovement()
    {
        float deltaTime = Time.deltaTime;

        // speed comes back as walk or run speed, and m_Input is refreshed as a side effect.
        GetInput(out speed);
        // always move along the camera forward as it is the direction that it being aimed at
        Vector3 desiredMove;

        if (!DebugManager.FreeCam)
        {
            // In normal play movement follows the body's axes; in free-camera mode it follows the
            // camera's axes, so looking up and moving forward also rises.
            desiredMove = transform.forward * m_Input.y + transform.right * m_Input.x;
        }
        else
        {
            desiredMove = Camera.main.transform.forward * m_Input.y + Camera.main.transform.right * m_Input.x;
        }

        // get a normal for the surface that is being touched to move along it
        if (!DebugManager.FreeCam)
        {
            RaycastHit hitInfo;
            // Casts a sphere down half the capsule height on groundingLayerMask and projects the
            // move onto the hit surface's normal, so walking on a slope follows it.
            Physics.SphereCast(transform.position, m_CharacterController.radius, Vector3.down, out hitInfo,
                m_CharacterController.height * 0.5f, groundingLayerMask);
            desiredMove = Vector3.ProjectOnPlane(desiredMove, hitInfo.normal);
        }

        // Clamped only above length 1, so partial stick input keeps its smaller magnitude.
        if (desiredMove.sqrMagnitude > 1.0f)
        {
            desiredMove.Normalize();
        }

        // Outside free camera only x and z are overwritten; y keeps its accumulated gravity or
        // jump speed.
        m_MoveDir.x = desiredMove.x * speed;
        if (DebugManager.FreeCam)
        {
            m_MoveDir.y = desiredMove.y * speed;
        }
        m_MoveDir.z = desiredMove.z * speed;

        // Grounded frames set vertical speed afresh; airborne frames in the else branch add
        // gravity × multiplier × deltaTime, e.g. -9.81 × 2 × 0.02 ≈ -0.39 per frame, so falling
        // speed builds up.
        if (m_CharacterController.isGrounded)
        {
            if (!DebugManager.FreeCam)
            {
                // A constant downward push keeps the controller touching the ground on slopes and
                // steps.
                m_MoveDir.y = -m_StickToGroundForce;

                // A buffered press whose deadline has not passed becomes a jump, and the deadline
                // is cleared so it fires once.
                if (Time.time < jumpButtonPressedTime)
                {
                    m_MoveDir.y = m_JumpSpeed;
                    PlayJumpSound();
                    jumpButtonPressedTime = -10;
                    m_Jumping = true;
                }

                // With no input and both x and z velocity above 0.1, the horizontal move becomes
                // half the current velocity in the opposite direction, braking the controller.
                if (m_CharacterController.velocity.x > 0.1f)
                {
                    if (m_CharacterController.velocity.z > 0.1f && m_Input.x == 0 && m_Input.y == 0)
                    {
                        m_MoveDir.x = -m_CharacterController.velocity.x * 0.5f;
                        m_MoveDir.z = -m_CharacterController.velocity.z * 0.5f;
                    }
                }
            }
            else if (m_CharacterController.velocity.x > 0.1f)
            {
                // Free-camera form of the same braking, which also requires a positive y velocity
                // and brakes y too.
                if (m_CharacterController.velocity.y > 0.1f)
                {
                    if (m_CharacterController.velocity.z > 0.1f && m_Input.x == 0 && m_Input.y == 0)
                    {
                        m_MoveDir.x = -m_CharacterController.velocity.x * 0.5f;
                        m_MoveDir.y = -m_CharacterController.velocity.y * 0.5f;
                        m_MoveDir.z = -m_CharacterController.velocity.z * 0.5f;
                    }
                }
            }
        }
        else if (!DebugManager.FreeCam)
        {
            // Falldown sequence!
            m_MoveDir += Physics.gravity * m_GravityMultiplier * deltaTime;
        }

        if (DebugManager.FreeCam)
        {
            transform.Translate(m_MoveDir * deltaTime, Space.World);
        }
        else
        {
            // The collision flags are kept for the ceiling check in the next Update.
            m_CollisionFlags = m_CharacterController.Move(m_MoveDir * deltaTime);
        }
        // Step and camera updates use the velocity the controller reports after this move.
        ProgressStepCycle(speed);
        UpdateCameraPosition(speed);
    }

    private void PlayJumpSound()
    {		
		SoundSurface.SurfaceType surfaceType = SurfaceTypeUnderFoot();

		if (surfaceType == SoundSurface.SurfaceType.Default)
		{
			JALVIRIOSoundManager.PlayOneShot(SoundJumpDefault, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        }
		else if (surfaceType == SoundSurface.SurfaceType.Carpet)
		{
			JALVIRIOSoundManager.PlayOneShot(SoundJumpCarpet, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        }
		else
		{
			JALVIRIOSoundManager.PlayOneShot(SoundJumpWood, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        }
    }

    private void ProgressStepCycle(float speed)
    {
        // Advances only while the controller moves and there is input, so being pushed with no
        // input makes no steps.
        if (m_CharacterController.velocity.sqrMagnitude > 0 && (m_Input.x != 0 || m_Input.y != 0))
        {
            // The cycle grows by actual speed plus input speed, scaled by 1 when walking or
            // m_RunstepLenghten when running; e.g. velocity 4 and walk speed 4 give 8 units per
            // second, so with m_StepInterval 5 a footstep plays every 0.625 s.
            m_StepCycle += (m_CharacterController.velocity.magnitude + (speed*(m_IsWalking ? 1f : m_RunstepLenghten)))*
                            Time.deltaTime;
        }
        
        if (!(m_StepCycle > m_NextStep))
        {
            return;
        }

        // The next threshold is set before playing, so a step that falls while airborne is used up
        // silently.
        m_NextStep = m_StepCycle + m_StepInterval;

        PlayFootStepAudio();
    }


    private void PlayFootStepAudio()
    {
        if (!m_CharacterController.isGrounded)
        {
            return;
        }

        Vector3 pos;
        if (leftFootNext)
        {
            pos = leftFoot.position;
        }
        else
        {
            pos = rightFoot.position;
        }

        // The surface is read under the same foot the sound plays at, before leftFootNext flips to
        // alternate feet.
        SoundSurface.SurfaceType surfaceType = SurfaceTypeUnderFoot(leftFootNext);

        leftFootNext = !leftFootNext;

		if (surfaceType == SoundSurface.SurfaceType.Default)
		{
			JALVIRIOSoundManager.PlayOneShot(SoundFootstepDefault, pos, JALVIRIOSoundManager.SoundType.Effect);			
        }
		else if (surfaceType == SoundSurface.SurfaceType.Carpet)
		{
			JALVIRIOSoundManager.PlayOneShot(SoundFootstepCarpet, pos, JALVIRIOSoundManager.SoundType.Effect);			
        }
		else
		{
			// Any surface other than Default or Carpet plays the wood clip, as in the landing and
			// jump sounds.
			JALVIRIOSoundManager.PlayOneShot(SoundFootstepWood, pos, JALVIRIOSoundManager.SoundType.Effect);			
        }
    }

	private SoundSurface.SurfaceType SurfaceTypeUnderFoot(bool underLeftFoot = true)
	{
		Vector3 footPosition = underLeftFoot ? leftFoot.position : rightFoot.position;
		
		SoundSurface.SurfaceType surfaceType = SoundSurface.SurfaceType.Default;

		RaycastHit floorHit;
		// A 0.5-unit downward ray from the foot on soundSurfaceLayerMask; a miss or a collider
		// without a SoundSurface gives Default.
		if (Physics.Raycast(footPosition, Vector3Down, out floorHit, 0.5f, soundSurfaceLayerMask))
        {
            SoundSurface floorSurface = floorHit.collider.GetComponent<SoundSurface>();
			
			if (floorSurface)
			{
				surfaceType = floorSurface.surfaceType;
	        }
     	}
		return surfaceType;
	}

    private void UpdateCameraPosition(float speed)
    {
        if (!m_UseHeadBob)
        {
            return;
        }

        Vector3 newCameraPosition;
        // While grounded and moving, head bob advances with the same step speed as the footstep
        // cycle, then the jump-bob offset is subtracted from the height.
        if (m_CharacterController.velocity.magnitude > 0 && m_CharacterController.isGrounded)
        {
            m_Camera.transform.localPosition =
                m_HeadBob.DoHeadBob(m_CharacterController.velocity.magnitude +
                                    (speed*(m_IsWalking ? 1f : m_RunstepLenghten)));
            newCameraPosition = m_Camera.transform.localPosition;
            newCameraPosition.y = m_Camera.transform.localPosition.y - m_JumpBob.Offset();
        }
        else
        {
            // Otherwise x and z keep their current values and only the height returns to the
            // original camera height minus the jump-bob offset.
            newCameraPosition = m_Camera.transform.localPosition;
            newCameraPosition.y = m_OriginalCameraPosition.y - m_JumpBob.Offset();
        }
        m_Camera.transform.localPosition = newCameraPosition;
    }


    private void GetInput(out float speed)
    {
        // Read input
        float horizontal = InputSystem.GetAxis(InputSystem.ActionStrafe);
        float vertical = InputSystem.GetAxis(InputSystem.ActionMoveForward);
        bool wasWalking = m_IsWalking;

        m_IsWalking = !InputSystem.GetButton(InputSystem.ActionRun);

        // Crouching forces walk speed even while the run button is held.
        m_IsWalking |= m_Crouching;

		if (InputSystem.LeftJoystickInUse())
		{
            float horizSign = Mathf.Sign(horizontal);
            float vertSign = Mathf.Sign(vertical);
            horizontal = Mathf.Abs(horizontal);
            vertical = Mathf.Abs(vertical);
            // Joystick response curve: |v|^1.75 with the sign restored, so 0.5 becomes about 0.30
            // while full deflection stays 1, giving finer control near the centre.
            horizontal = horizontal * Mathf.Pow(horizontal, 3/4f) * horizSign;
            vertical = vertical * Mathf.Pow(vertical, 3/4f) * vertSign;
		}

		speed = m_IsWalking ? m_WalkSpeed : m_RunSpeed;
        m_Input = new Vector2(horizontal, vertical);

        // normalize input if it exceeds 1 in combined length:
        if (m_Input.sqrMagnitude > 1)
        {
            // Keeps diagonal keyboard input, (1, 1) with length 1.41, from moving faster than
            // straight input.
            m_Input.Normalize();
        }

        // handle speed change to give an fov kick
        // only if the player is going to a run, is running and the fovkick is to be used
        if (m_IsWalking != wasWalking && m_UseFovKick)
        {
            // A FOV kick only starts when the walk/run state changes while the character is
            // moving.
            Vector3 characterVelocity = m_CharacterController.velocity;
            if (characterVelocity.sqrMagnitude > 0.0f)
            {
                // Stop all other fov kicks currently happening.
                StopAllCoroutines();
                // StopAllCoroutines halts every coroutine on this component, a running landing bob
                // included, before the new kick starts.
                StartCoroutine(m_IsWalking ? m_FovKick.FOVKickDown() : m_FovKick.FOVKickUp());
            }
        }
    }

    private void RotateView()
    {
    }

    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (!DebugManager.FreeCam)
        {
            // Surfaces whose normal lies within the slope limit of up count as ground being stood
            // on and are left alone; only non-kinematic rigidbodies are pushed.
            Rigidbody body = hit.collider.attachedRigidbody;

            //dont move the rigidbody if the character is on top of it
            if (Vector3.Angle(hit.normal, Vector3.up) < m_CharacterController.slopeLimit)
            {
                return;
            }

            if (body == null || body.isKinematic)
            {
                return;
            }

            // An impulse of a tenth of the controller's velocity, applied at the contact point so
            // the body can also turn.
            body.AddForceAtPosition(m_CharacterController.velocity * 0.1f, hit.point, ForceMode.Impulse);
        }
    }
}

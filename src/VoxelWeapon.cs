/*
 * Makes one piece of a weapon into a probe that hits voxels. It keeps a collider sized from the
 * damage settings. Once CreateRigidbody has added a Rigidbody, it records its pose every fixed
 * step in ring buffers, so callers can compare the current pose with an older one. Contacts with
 * VoxelObjects are gathered, once per object, into a list. The piece then registers itself with
 * VoxelWeaponManager, whose LateUpdate calls HandleHitObjects to pass each object to WeaponHit and
 * empty the list. Hit force comes from the parent weapon when one is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class VoxelWeapon : MonoBehaviour
{
	const int	PreviousPosBufferLength = 8;		// The length of the array storing previous positions.
	
	#region Variables
	
	public WeaponBase			parentWeapon;
	public float				hitForce = 10.0f;				// How much of a force to use when hitting objects.
	
	/// <summary>
	/// When true, this picks a sphere collider and wins over useNearPlaneTest; when both are false,
	/// a thin box sized by damageWidth and damageHeight is used.
	/// </summary>
	public bool					usePointLineTest = true;
	public bool					useNearPlaneTest;
	public float				damageRadius = 0.2f;
	public float				damageWidth = 0.1f;
	public float				damageHeight = 0.5f;
	
	public bool 				canCutHair = true;
	
	public bool					lockToParent = true;			// Whether this weapon piece should stick to the parent weapon's movement.
	private Vector3				parentOffsetPosition;			// The local position offset from the parent weapon.
	private Quaternion			parentOffsetRotation;			// The local rotation offset from the parent weapon.
	public bool					restrictRigidbody;				// Whether the Rigidbody of this weapon piece should lock its position and rotation.
	
	public bool					isTrigger;						// Whether this weapon piece should check for collisions with triggers.
	
	public bool					updateWithoutParentWeapon;		// Whether this weapon piece should always update when there is no parent weapon specified. Eg, for testing.
	
	// Store the objects hit until the next LateUpdate.
	private	bool				registeredHit;
	/// <summary>
	/// Holds each voxel object hit since the last HandleHitObjects call, with no duplicates.
	/// </summary>
	private List<VoxelObject>	voxelObjectsHit = new List<VoxelObject>(4);
	
	// Previous positions. 
	private int					previousPosIndex = 7;
	/// <summary>
	/// These four arrays are written in step at the same index, so one index gives a whole pose:
	/// position, forward, right and up.
	/// </summary>
	private Vector3[]			previousPosition = new Vector3[PreviousPosBufferLength];
	private Vector3[]			previousForward = new Vector3[PreviousPosBufferLength];
	private Vector3[]			previousRight = new Vector3[PreviousPosBufferLength];
	private Vector3[]			previousUp = new Vector3[PreviousPosBufferLength];
	
	// Collision.
	private Collider			thisCollider;
	/// <summary>
	/// Starts false, so the SetupCollider call in OnEnable turns the collider off until hit force
	/// is set above zero.
	/// </summary>
	private bool				collisionActive;
	public bool 				collideOnlyIfHasHitForce = true;

	// Rigidbody.
	private int					previousPosWriteIndex;
	/// <summary>
	/// Slot holding the newest sample; previousPosWriteIndex is the slot the next fixed step fills.
	/// </summary>
	private int					previousPosReadIndex;
	private Rigidbody			thisRigidbody;

	// Settings.
	private bool				debugDrawCollision = true;
	
	#endregion
	
    #region Properties
    
    /// <summary>
    /// This is the pose from the last active FixedUpdate, not the live transform.
    /// </summary>
    public Vector3 CurrentPosition
    {
	    get
	    {
			return previousPosition[previousPosReadIndex];
		}
    }
    
	public Vector3 CurrentForward
    {
	    get
	    {
			return previousForward[previousPosReadIndex];
		}
    }
	
	public Vector3 CurrentRight
    {
	    get
	    {
			return previousRight[previousPosReadIndex];
		}
    }
    
	public Vector3 CurrentUp
    {
	    get
	    {
			return previousUp[previousPosReadIndex];
		}
    }
	
    /// <summary>
    /// Once the buffer has been filled, this is the sample taken six active fixed steps before
    /// CurrentPosition.
    /// </summary>
    public Vector3 PreviousPosition
    {
	    get
	    {
			return previousPosition[previousPosIndex];
		}
    }
	
	public Vector3 PreviousForward
    {
	    get
	    {
			return previousForward[previousPosIndex];
		}
    }
	
	public Vector3 PreviousRight
    {
	    get
	    {
			return previousRight[previousPosIndex];
		}
    }
	
	public Vector3 PreviousUp
    {
	    get
	    {
			return previousUp[previousPosIndex];
		}
    }

	/// <summary>
	/// With a parent weapon, the parent's currentHitForce is used and the local hitForce field is
	/// ignored.
	/// </summary>
	public float HitForce
	{
		get
		{
			if (parentWeapon)
			{
				return parentWeapon.currentHitForce;
			}
			else
			{
				return hitForce;
			}
		}

		// Without a parent weapon, only the collider is switched and the local hitForce stays as
		// it was.
		set
		{
			if (parentWeapon)
			{
				parentWeapon.currentHitForce = value;
			}

			SetCollision(value > 0);
		}
	}
	
	public bool CanCutHair
    {
	    get
	    {
			if (parentWeapon)
			{
				return parentWeapon.canCutHair;
			}
			else
			{
				return canCutHair;
			}
		}
    }
	
	public float HitForceDeadMod
    {
	    get
	    {
			if (parentWeapon)
			{
				return parentWeapon.deadHitForceMod;
			}
			else
			{
				return 1.0f;
			}
		}
    }
    
    #endregion
    
	#region Methods
	
	// Initialisation.
	void OnEnable()
	{
		// Records the local pose so FixedUpdate can snap the piece back to it while locked to the
		// parent.
		parentOffsetPosition = transform.localPosition;
		parentOffsetRotation = transform.localRotation;
		
		if (lockToParent)
		{
			restrictRigidbody = true;
		}
		
		gameObject.layer = LayerManager.VoxelWeaponLayer;
		
		thisRigidbody = GetComponent<Rigidbody>();
		
		// Any Rigidbody already present is removed, so the piece stays passive until
		// CreateRigidbody is called.
		if (thisRigidbody != null)
		{
			DestroyRigidbody();
		}
		
		thisRigidbody = null;
		
		// Fills every slot with the current pose, so Previous and Current values agree until
		// samples build up.
		for ( int i=0; i < PreviousPosBufferLength; ++i )
		{
			previousPosition[i] = transform.position;
			previousForward[i] = transform.forward;
			previousRight[i] = transform.right;
			previousUp[i] = transform.up;
		}

		SetupCollider();
	}

	public void CreateRigidbody()
	{
		if (!thisRigidbody)
		{
			thisRigidbody = GetComponent<Rigidbody>();

			if (!thisRigidbody)
			{
				thisRigidbody = gameObject.AddComponent<Rigidbody>();
			}

			// Continuous detection helps a fast swing register contacts that discrete steps might
			// pass through.
			thisRigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
			thisRigidbody.useGravity = false;

			// The constraints freeze the body while it is locked; FixedUpdate then clears
			// isKinematic while the weapon is active, and the transform is still moved by hand.
			if (lockToParent || restrictRigidbody)
			{
				thisRigidbody.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;
				thisRigidbody.freezeRotation = true;
				thisRigidbody.isKinematic = true;
			}
		}
	}

	public void DestroyRigidbody()
	{
		if (thisRigidbody)
		{
			Destroy(thisRigidbody);
		}
		
		thisRigidbody = null;
	}
	
	// Fixed update.
	void FixedUpdate()
	{
		// Retrieve kinematic state and frame hit state from weapons.
		if (thisRigidbody)
		{			
			// A piece records samples only when it has no parent and updateWithoutParentWeapon is
			// set, or when its parent is held or thrown and is either held by the player or has
			// positive hit force.
			if ((!parentWeapon && updateWithoutParentWeapon) || (parentWeapon && (parentWeapon.held || parentWeapon.thrown) &&  (parentWeapon.heldByPlayer || HitForce > 0.0f)))
			{
				thisRigidbody.isKinematic = false;

				if (lockToParent)
				{
					// Snapping to the stored offset and copying it into the Rigidbody keeps the
					// physics body with the weapon instead of drifting.
					transform.localPosition = parentOffsetPosition;
					transform.localRotation = parentOffsetRotation;
					
					if (thisRigidbody)
					{
						thisRigidbody.position = transform.position;
						thisRigidbody.rotation = transform.rotation;
					}
				}

				// Swap buffers.
				previousPosition[previousPosWriteIndex] = thisRigidbody.position;
				previousForward[previousPosWriteIndex] = transform.forward;
				previousRight[previousPosWriteIndex] = transform.right;
				previousUp[previousPosWriteIndex] = transform.up;
				
				previousPosReadIndex = previousPosWriteIndex; 				// We want to use the position now as the read position.
				// Both indices wrap modulo 7. After each step previousPosIndex equals the next
				// write slot; starting from 0 and 7, the first step leaves read 0, write 1 and
				// previous 1.
				previousPosWriteIndex = (previousPosWriteIndex + 1) % 7;
				previousPosIndex = (previousPosIndex + 1) % 7; 			// We need to use the position from previousPosIndex frames ago as the old position.
			}
			else if (restrictRigidbody && thisRigidbody)
			{
				// Restrict active ragdoll.
				thisRigidbody.isKinematic = true;
			}
		}
	}
	
	public void HandleHitObjects()
	{
		// Perform operations on the list of voxels hit.
		registeredHit = false;

		int length = voxelObjectsHit.Count;
		
		// If hit force has dropped to zero by LateUpdate, the gathered objects are thrown away
		// unhit.
		if (HitForce > 0.0f)
		{
			for ( int i=0; i < length; ++i )
			{
				voxelObjectsHit[i].WeaponHit(this);
			}
		}
		
		// Clear list if any objects were hit.
		if (length > 0)
		{
			voxelObjectsHit.Clear();
		}
	}
	
	void OnCollisionEnter(Collision collisionInfo)
	{
		CollisionHandler(collisionInfo);
	}
	
	void OnCollisionStay(Collision collisionInfo)
	{
		CollisionHandler(collisionInfo);
	}
	
	void CollisionHandler(Collision collisionInfo)
	{
		if (HitForce > 0.0f)
		{
			// One collision can report several contacts on the same object; HitVoxelObject drops
			// the repeats.
			int numContacts = collisionInfo.contacts.Length;
			
			for ( int i=0; i < numContacts; ++i )
			{
				VoxelObject voxelObject = collisionInfo.contacts[i].otherCollider.GetComponent<VoxelObject>();
				
				if (voxelObject)
				{
					HitVoxelObject(voxelObject);
				}
			}
		}
	}
	
	void OnTriggerEnter(Collider otherCollider)
	{
		TriggerCollisionHandler(otherCollider);
	}
	
	void OnTriggerStay(Collider otherCollider)
	{
		TriggerCollisionHandler(otherCollider);
	}
	
	void TriggerCollisionHandler(Collider otherCollider)
	{
		if (HitForce > 0.0f)
		{
			VoxelObject voxelObject = otherCollider.GetComponent<VoxelObject>();
				
			if (voxelObject)
			{
				HitVoxelObject(voxelObject);
			}
		}
	}

	public void SetCollision(bool collisionActive)
	{
		// When collideOnlyIfHasHitForce is false, the collider and collisionActive are left
		// exactly as they are.
		if (!collideOnlyIfHasHitForce)
		{
			return;
		}

		this.collisionActive = collisionActive;

		if (thisCollider)
		{
			thisCollider.enabled = collisionActive;
		}
	}

	public void HitVoxelObject(VoxelObject voxelObject)
	{
		// Skips body parts that belong to the character holding the parent weapon, so a wielder
		// never hits themselves.
		if ((!parentWeapon || !voxelObject.bodyPart || voxelObject.bodyPart.enemy != parentWeapon.characterHolding))
		{
			if ( !voxelObjectsHit.Contains(voxelObject) )
			{
				voxelObjectsHit.Add(voxelObject);
				
				// Registers with the manager only once per batch; HandleHitObjects clears the flag
				// so the next batch registers again.
				if ( !registeredHit )
				{
					VoxelWeaponManager.RegisterVoxelWeaponHit(this);
					registeredHit = true;
				}
			}
		}
	}
	
	[ContextMenu("Setup Collider")]
	void SetupCollider()
	{
		// Setup collider.
		if (usePointLineTest)
		{
			thisCollider = GetComponent<Collider>();

			// A collider of the wrong shape is destroyed and replaced, so the component always
			// ends up with the shape this mode needs.
			if (thisCollider != null && !(thisCollider is SphereCollider))
			{
				Destroy(thisCollider);
				thisCollider = null;
			}

			// The sphere radius set below is max(0.15, damageRadius) * 1.5, so the default 0.2
			// gives 0.3.
			if (thisCollider == null)
			{
				thisCollider = gameObject.AddComponent<SphereCollider>();
			}
			
			((SphereCollider)thisCollider).radius = Mathf.Max(0.15f, damageRadius) * 1.5f;
		}
		else if (useNearPlaneTest)
		{
			thisCollider = GetComponent<Collider>();

			if (thisCollider != null && !(thisCollider is BoxCollider))
			{
				Destroy(thisCollider);
				thisCollider = null;
			}

			// Near-plane box: width and depth are max(damageRadius * 1.5, 0.3), and the centre
			// sits at half height, so the box rises from the pivot along local up; the defaults
			// give 0.3 by 0.5 by 0.3.
			if (thisCollider == null)
			{
				thisCollider = gameObject.AddComponent<BoxCollider>();
			}
			
			((BoxCollider)thisCollider).size = new Vector3(Mathf.Max(damageRadius * 1.5f, 0.3f), damageHeight, Mathf.Max(damageRadius * 1.5f, 0.3f));
			((BoxCollider)thisCollider).center = new Vector3(0.0f, damageHeight * 0.5f, 0.0f);
		}
		else
		{
			thisCollider = GetComponent<Collider>();

			if (thisCollider != null && !(thisCollider is BoxCollider))
			{
				Destroy(thisCollider);
				thisCollider = null;
			}

			// The default box is damageWidth by damageHeight and 0.05 deep, centred on the pivot.
			if (thisCollider == null)
			{
				thisCollider = gameObject.AddComponent<BoxCollider>();
			}
			
			((BoxCollider)thisCollider).size = new Vector3(damageWidth, damageHeight, 0.05f);
		}
		
		// Only ever sets the flag to true, so a collider already marked as a trigger stays one.
		if (isTrigger)
		{
			thisCollider.isTrigger = isTrigger;
		}

		// Applies the current on/off state to a collider that may have just been created.
		SetCollision(collisionActive);
	}
	
    public void SwingPlanes(ref Vector3[] planeNormals, ref Vector3[] planePoints)
    {
		// Each axis is the average of the old and current directions; if they point opposite ways
		// the sum is near zero and normalized returns a zero vector.
		Vector3 forward = (PreviousForward + transform.forward).normalized;
		Vector3 up = (PreviousUp + transform.up).normalized;
		Vector3 right = (PreviousRight + transform.right).normalized;
		
		planeNormals[0] = forward;
		planeNormals[1] = -forward;
		planeNormals[2] = right;
		planeNormals[3] = -right;
		planeNormals[4] = up;
		planeNormals[5] = -up;
		
		// The six planes enclose the swept box: the two forward planes pass through the old and
		// new positions, and the side and top planes sit half the width or height from the old
		// position.
		planePoints[0] = PreviousPosition;
		planePoints[1] = transform.position;
		planePoints[2] = PreviousPosition - right * damageWidth * 0.5f;
		planePoints[3] = PreviousPosition + right * damageWidth * 0.5f;
		planePoints[4] = PreviousPosition - up * damageHeight * 0.5f;
		planePoints[5] = PreviousPosition + up * damageHeight * 0.5f;
    }
    
    public Vector3[] SlicePlanePoints()
    {
		// The three points span the plane made by the motion and the current blade's length.
		return new Vector3[3] {
			PreviousPosition,
			transform.position,
			transform.position + transform.up * damageHeight
		};
    }
    
    public Vector3[] TriangleTestPoints()
    {
		// Corners of the quad swept by the blade's base and tip between the old pose and the
		// current one.
		return new Vector3[4] {
			PreviousPosition, // 0
			PreviousPosition + PreviousUp * damageHeight, // 1
			transform.position, // 2
			transform.position + transform.up * damageHeight // 3
		};
    }
	
	// Debug.
	void OnDrawGizmos()
	{
		if (usePointLineTest)
		{
			if (debugDrawCollision)
			{
				Gizmos.color = new Color(0.00f, 0.10f, 1.00f, 0.20f);
				Gizmos.DrawSphere(PreviousPosition, damageRadius);
			}
			
			Gizmos.color = new Color(1.00f, 0.10f, 0.00f, 0.20f);
			Gizmos.DrawSphere(transform.position, damageRadius);
		}
		else if (useNearPlaneTest)
		{
			if (debugDrawCollision && Application.isPlaying)
			{
				// LookRotation needs non-zero vectors; outside play mode OnEnable has not filled
				// the buffers, so they stay zero.
				if (PreviousForward.x == 0.0f && PreviousForward.y == 0.0f && PreviousForward.z == 0.0f ||
				    PreviousUp.x == 0.0f && PreviousUp.y == 0.0f && PreviousUp.z == 0.0f)
				{
					return;
				}
					
				Gizmos.matrix = Matrix4x4.TRS(PreviousPosition, Quaternion.LookRotation(PreviousForward, PreviousUp), Vector3.one);
				
				Gizmos.color = new Color(0.00f, 0.10f, 1.00f, 0.20f);
				Gizmos.DrawCube(new Vector3(0.0f, damageHeight * 0.5f, 0.0f), new Vector3(damageRadius, damageHeight, damageRadius));
				
				Gizmos.matrix = Matrix4x4.identity;
			}
			
			Gizmos.matrix = transform.localToWorldMatrix;
		
			Gizmos.color = new Color(1.00f, 0.10f, 0.00f, 0.20f);
			Gizmos.DrawCube(new Vector3(0.0f, damageHeight * 0.5f, 0.0f), new Vector3(damageRadius, damageHeight, damageRadius));
			
			Gizmos.matrix = Matrix4x4.identity;
		}
		else if (debugDrawCollision)
		{
			// Moves the transform to the old pose only to get its matrix, then restores the saved
			// position and orientation below.
			Vector3 tempPos = transform.position;
			Vector3 tempFwd = transform.forward;
			Vector3 tempUp = transform.up;
			transform.position = PreviousPosition;
			transform.rotation = Quaternion.LookRotation(PreviousForward, PreviousUp);
			Gizmos.matrix = transform.localToWorldMatrix;
			
			Gizmos.color = new Color(0.00f, 0.10f, 1.00f, 0.20f);
			Gizmos.DrawCube(Vector3.zero, new Vector3(damageWidth, damageHeight, 0.001f));
			
			Gizmos.color = new Color(0.00f, 0.10f, 1.00f, 0.50f);
			Gizmos.DrawWireCube(Vector3.zero, new Vector3(damageWidth, damageHeight, 0.001f));
			
			Gizmos.color = new Color(0.50f, 0.75f, 1.50f, 0.50f);
			Gizmos.DrawLine(Vector3.zero, Vector3.forward * 0.3f);
			Gizmos.DrawLine(Vector3.up * -damageHeight * 0.5f, Vector3.up * damageHeight * 0.5f);
			Gizmos.DrawLine(Vector3.right * -damageWidth * 0.5f, Vector3.right * damageWidth * 0.5f);
		
			Gizmos.matrix = Matrix4x4.identity;
			
			transform.position = tempPos;
			transform.rotation = Quaternion.LookRotation(tempFwd, tempUp);
		}
		else
		{
			Gizmos.matrix = transform.localToWorldMatrix;
		
			Gizmos.color = new Color(1.00f, 0.10f, 0.00f, 0.20f);
			Gizmos.DrawCube(Vector3.zero, new Vector3(damageWidth, damageHeight, 0.001f));
			
			Gizmos.color = new Color(1.00f, 0.10f, 0.00f, 0.50f);
			Gizmos.DrawWireCube(Vector3.zero, new Vector3(damageWidth, damageHeight, 0.001f));
			
			Gizmos.color = new Color(1.00f, 0.75f, 0.50f, 0.50f);
			Gizmos.DrawLine(Vector3.zero, Vector3.forward * 0.3f);
			Gizmos.DrawLine(Vector3.up * -damageHeight * 0.5f, Vector3.up * damageHeight * 0.5f);
			Gizmos.DrawLine(Vector3.right * -damageWidth * 0.5f, Vector3.right * damageWidth * 0.5f);
		
			Gizmos.matrix = Matrix4x4.identity;
		}
	}

	#endregion
}

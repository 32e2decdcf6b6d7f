/*
 * Saves Rigidbody mass and CharacterJoint settings into two static lists, then rebuilds those
 * components on other objects by list index. The Copy and Add calls append entries, and the
 * AddStored calls read them back by position, so callers must use the same index for each object
 * in both phases. Nothing here clears the lists.
 */
using UnityEngine;
using System.Collections.Generic;


public class RigidbodySettings
{
	public float mass = 1f;


	public RigidbodySettings(float pMass)
	{
		mass = pMass;
	}
}


public class CharacterJointSettings
{
	/// <summary>
	/// True when the copied joint's connected body was not its parent's Rigidbody. On restore, the
	/// joint then connects to the grandparent's Rigidbody.
	/// </summary>
	public bool connectTwoAbove;
	public Vector3 anchor;
	public Vector3 axis;
	public Vector3 connectedAnchor;
	public Vector3 swingAxis;
	public float lowTwistLimit;
	public float highTwistLimit;
	public float swing1Limit;
	public float swing2Limit;


	public CharacterJointSettings(bool connectTwoAbove, Vector3 anchor, Vector3 axis, Vector3 connectedAnchor, Vector3 swingAxis,
		float lowTwistLimit, float highTwistLimit, float swing1Limit, float swing2Limit)
	{
		this.connectTwoAbove = connectTwoAbove;
		this.anchor = anchor;
		this.axis = axis;
		this.connectedAnchor = connectedAnchor;
		this.swingAxis = swingAxis;
		this.lowTwistLimit = lowTwistLimit;
		this.highTwistLimit = highTwistLimit;
		this.swing1Limit = swing1Limit;
		this.swing2Limit = swing2Limit;
	}
}


public class PhysicsStorage
{
	public static List<RigidbodySettings> StoredRigidbodySettings = new List<RigidbodySettings>(20);
	public static List<CharacterJointSettings> StoredCharacterJointSettings = new List<CharacterJointSettings>(20);


	public static void CopyRigidbodySettings(Rigidbody rbody)
	{
		StoredRigidbodySettings.Add(new RigidbodySettings(rbody.mass));
	}


	public static void AddEmptyCharacterJointSettings()
	{
		// The null entry takes up an index, and AddStoredCharacterJoint returns null for it
		// without adding a joint.
		StoredCharacterJointSettings.Add(null);
	}


	public static void CopyCharacterJointSettings(CharacterJoint joint)
	{
		// The joint's object must have a parent, or this line throws a NullReferenceException.
		Rigidbody parentRB = joint.transform.parent.GetComponent<Rigidbody>();
		// Only the limit value of each SoftJointLimit is stored. Bounciness and contact distance
		// are not kept.
		StoredCharacterJointSettings.Add(new CharacterJointSettings(joint.connectedBody != parentRB, joint.anchor, joint.axis, 
			joint.connectedAnchor, joint.swingAxis,
			joint.lowTwistLimit.limit, joint.highTwistLimit.limit, joint.swing1Limit.limit, joint.swing2Limit.limit
		));
	}


	public static Rigidbody AddStoredRigidbody(int storedIndex, GameObject go)
	{
		Rigidbody rbody = go.AddComponent<Rigidbody>();
		// An index outside the list makes the List indexer throw ArgumentOutOfRangeException.
		rbody.mass = StoredRigidbodySettings[storedIndex].mass;
		return rbody;
	}


	public static CharacterJoint AddStoredCharacterJoint(int storedIndex, GameObject go)
	{
		if (StoredCharacterJointSettings[storedIndex] == null)
		{
			return null;
		}

		CharacterJoint newJoint = go.AddComponent<CharacterJoint>();

		if (StoredCharacterJointSettings[storedIndex].connectTwoAbove)
		{
			// This path needs two levels of parents above go.
			newJoint.connectedBody = go.transform.parent.parent.GetComponent<Rigidbody>();
		}
		else
		{
			//make sure joint parent exists
			Rigidbody parentRB = go.transform.parent ? go.transform.parent.GetComponent<Rigidbody>() : null;
			if (parentRB)
			{
				newJoint.connectedBody = parentRB;
			}

			//temp while jiggling bone too much + resolves snapping joints
			go.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
		}

		newJoint.anchor = StoredCharacterJointSettings[storedIndex].anchor;
		newJoint.axis = StoredCharacterJointSettings[storedIndex].axis;
		newJoint.connectedAnchor = StoredCharacterJointSettings[storedIndex].connectedAnchor;
		newJoint.swingAxis = StoredCharacterJointSettings[storedIndex].swingAxis;
		// A new SoftJointLimit is built for each limit, so fields other than limit keep their
		// struct defaults.
		SoftJointLimit jointLimit;
		jointLimit = new SoftJointLimit();
		jointLimit.limit = StoredCharacterJointSettings[storedIndex].lowTwistLimit;
		newJoint.lowTwistLimit = jointLimit;
		jointLimit = new SoftJointLimit();
		jointLimit.limit = StoredCharacterJointSettings[storedIndex].highTwistLimit;
		newJoint.highTwistLimit = jointLimit;
		jointLimit = new SoftJointLimit();
		jointLimit.limit = StoredCharacterJointSettings[storedIndex].swing1Limit;
		newJoint.swing1Limit = jointLimit;
		jointLimit = new SoftJointLimit();
		jointLimit.limit = StoredCharacterJointSettings[storedIndex].swing2Limit;
		newJoint.swing2Limit = jointLimit;

		return newJoint;
	}
}

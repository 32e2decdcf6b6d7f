/*
 * Vector and quaternion helpers: squared ground-plane distance, distance from a point to a
 * segment's interior, rotation from axis vectors, and quaternion and cross products. The ref
 * overloads write into the caller's variable instead of returning a new struct.
 */
using UnityEngine;

public class JALVIRIOMath
{
	/// <summary>
	/// This field is never assigned here, so it keeps the default (0,0,0).
	/// </summary>
	public static Vector3 Vector3Zero;


	/// <summary>
	/// The y axis is ignored. For example, (0,5,0) and (3,0,4) give 9 + 16 = 25.
	/// </summary>
	public static float DistanceXZSqr(Vector3 positionA, Vector3 positionB)
	{
		float dx = positionA.x - positionB.x;
		float dz = positionA.z - positionB.z;
		return (dx * dx) + (dz * dz);
	}


	//from geometrictools.com/Documentation/DistancePoint3Line3.pdf
	public static bool DistancePointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd, out float distance)
	{
		// Squaring the distance gives the segment's squared length, which is the denominator of
		// the projection.
		float magSqr = Vector3.Distance(lineEnd, lineStart);
		magSqr *= magSqr;
		distance = 0f;

		// t is the point's projection along the segment: 0 at lineStart, 1 at lineEnd. For
		// example, start (0,0,0), end (10,0,0) and point (4,3,0) give t = 40/100 = 0.4, a closest
		// point of (4,0,0) and a distance of 3.
		float t = ((point.x - lineStart.x) * (lineEnd.x - lineStart.x) + (point.y - lineStart.y) * (lineEnd.y - lineStart.y) + (point.z - lineStart.z) * (lineEnd.z - lineStart.z)) / magSqr;

		// Points that project beyond either end return false with distance 0, so endpoint
		// distances are never measured.
		if (t < 0f || t > 1f)
		{
			return false;
		}

		Vector3 closePoint;
		closePoint.x = lineStart.x + (t * (lineEnd.x - lineStart.x));
		closePoint.y = lineStart.y + (t * (lineEnd.y - lineStart.y));
		closePoint.z = lineStart.z + (t * (lineEnd.z - lineStart.z));

		distance = Vector3.Distance(point, closePoint);
		return true;
	}


	/// <summary>
	/// The caller passes the squared segment length, so repeated tests against one segment skip
	/// recomputing it. The result stays squared, so no square root is taken; the example above
	/// gives 9.
	/// </summary>
	public static bool DistancePointLineSqr(float pointX, float pointY, float pointZ, Vector3 lineStart, Vector3 lineEnd, float lineStartEndSqrMag, out float distanceSqr)
	{
		distanceSqr = 0f;
		float t = (((pointX - lineStart.x) * (lineEnd.x - lineStart.x)) + ((pointY - lineStart.y) * (lineEnd.y - lineStart.y)) + ((pointZ - lineStart.z) * (lineEnd.z - lineStart.z))) / lineStartEndSqrMag;

		if (t < 0f || t > 1f)
		{
			return false;
		}

		// The point parameters are reused to hold the offset from the closest point.
		pointX -= lineStart.x + (t * (lineEnd.x - lineStart.x));
		pointY -= lineStart.y + (t * (lineEnd.y - lineStart.y));
		pointZ -= lineStart.z + (t * (lineEnd.z - lineStart.z));
		distanceSqr = (pointX * pointX) + (pointY * pointY) + (pointZ * pointZ);
		return true;
	}


	public static Quaternion LookRotation(Vector3 forwardN, Vector3 upN)
	{
		// OrthoNormalize normalizes forward and makes up perpendicular to it. right = up × forward
		// then completes the basis whose columns feed the trace formula below.
		Vector3.OrthoNormalize(ref forwardN, ref upN);
		Vector3 rightN = Vector3.Cross(upN, forwardN);
		
		// Convert the rotation matrix to a quaternion
		Quaternion quaternion = new Quaternion();
		// w comes from the trace of the rotation matrix, and the other parts divide off-diagonal
		// differences by 4w. forward (0,0,1) with up (0,1,0) gives right (1,0,0), w = 1 and x = y
		// = z = 0, which is identity.
		quaternion.w = Mathf.Sqrt(1.0f + rightN.x + upN.y + forwardN.z) * 0.5f;
		float scale = 1 / (4.0f * quaternion.w);
		quaternion.x = (upN.z - forwardN.y) * scale;
		quaternion.y = (forwardN.x - rightN.z) * scale;
		quaternion.z = (rightN.y - upN.x) * scale;

		return quaternion;
	}


	/// <summary>
	/// Same conversion, but the three axes must already be orthonormal, since nothing here
	/// normalizes them.
	/// </summary>
	public static void LookRotation(ref Quaternion result, Vector3 forwardON, Vector3 upON, Vector3 rightON)
	{
		result.w = Mathf.Sqrt(1.0f + rightON.x + upON.y + forwardON.z) * 0.5f;
		float scale = 1 / (4.0f * result.w);
		result.x = (upON.z - forwardON.y) * scale;
		result.y = (forwardON.x - rightON.z) * scale;
		result.z = (rightON.y - upON.x) * scale;
	}


	public static Quaternion MultiplyQuaternions(Quaternion q1, Quaternion q2)
	{
		Quaternion temp;
		
		// This is the Hamilton product q1·q2; when it rotates a vector, q2 is applied first and
		// then q1.
		temp.w = q1.w * q2.w - q1.x * q2.x - q1.y * q2.y - q1.z * q2.z;
		temp.x = q1.w * q2.x + q1.x * q2.w + q1.y * q2.z - q1.z * q2.y;
		temp.y = q1.w * q2.y - q1.x * q2.z + q1.y * q2.w + q1.z * q2.x;
		temp.z = q1.w * q2.z + q1.x * q2.y - q1.y * q2.x + q1.z * q2.w;
		
		return temp;
	}


	//Quaternion.operator*
	public static void MultiplyQuaternions(ref Quaternion result, Quaternion q2)
	{
		// result is overwritten one part at a time while its old values are still needed, so they
		// are copied first. This computes result = result · q2.
		float q1w = result.w;
		float q1x = result.x;
		float q1y = result.y;
		float q1z = result.z;
		
		result.w = q1w * q2.w - q1x * q2.x - q1y * q2.y - q1z * q2.z;
		result.x = q1w * q2.x + q1x * q2.w + q1y * q2.z - q1z * q2.y;
		result.y = q1w * q2.y - q1x * q2.z + q1y * q2.w + q1z * q2.x;
		result.z = q1w * q2.z + q1x * q2.y - q1y * q2.x + q1z * q2.w;
	}


	//Quaternion.operator*
	public static void MultiplyQuaternions(Quaternion q1, ref Quaternion result)
	{
		// Same idea with result as the right operand: result = q1 · result.
		float q2w = result.w;
		float q2x = result.x;
		float q2y = result.y;
		float q2z = result.z;
		
		result.w = q1.w * q2w - q1.x * q2x - q1.y * q2y - q1.z * q2z;
		result.x = q1.w * q2x + q1.x * q2w + q1.y * q2z - q1.z * q2y;
		result.y = q1.w * q2y - q1.x * q2z + q1.y * q2w + q1.z * q2x;
		result.z = q1.w * q2z + q1.x * q2y - q1.y * q2x + q1.z * q2w;
	}


	//Vector3.Cross
	public static void CrossProduct(ref Vector3 result, Vector3 v0, Vector3 v1)
	{
		// v0 and v1 arrive as copies, so passing the same variable as result and as an input still
		// gives the correct cross product.
		result.x = v0.y * v1.z - v0.z * v1.y;
		result.y = v0.z * v1.x - v0.x * v1.z;
		result.z = v0.x * v1.y - v0.y * v1.x;
	}
}

/*
 * Shared constants, axis and per-face tangent vectors, and small independent helpers: spreading a
 * float over four channels and reading it back, flooring a vector, and computing a drag-limited
 * falling speed. The static fields are shared by all callers, and nothing here depends on call
 * order.
 */
using UnityEngine;

public static class BlockMath
{
	/// <summary>
	/// 1e-45f rounds to the smallest positive subnormal float.
	/// </summary>
	public const float Epsilon = 1e-45f;
	public const float ByteRangeToFloat = 255f;
	public const float FloatToByteRange = 1f / ByteRangeToFloat;

	public const int AndToZoneSpaceXZ = 65280;
	public const int AndToZoneSpaceY = 65472;

	public static Vector3 Vec3Right = new Vector3(1f, 0f, 0f);
	public static Vector3 Vec3Left = new Vector3(-1f, 0f, 0f);
	public static Vector3 Vec3Up = new Vector3(0f, 1f, 0f);
	public static Vector3 Vec3Down = new Vector3(0f, -1f, 0f);
	public static Vector3 Vec3Forward = new Vector3(0f, 0f, 1f);
	public static Vector3 Vec3Back = new Vector3(0f, 0f, -1f);
	public static Vector3 Vec3Zero = new Vector3(0f, 0f, 0f);
	public static Vector3 Vec3One = new Vector3(1f, 1f, 1f);
	public static Vector4 Vec4Zero = new Vector4(0f, 0f, 0f, 0f);

	/// <summary>
	/// Every face tangent has w = -1, which in Unity's tangent convention flips the bitangent sign
	/// for all six faces alike.
	/// </summary>
	public static Vector4 FaceTangentForward = new Vector4(-1f, 0f, 0f, -1f);
	public static Vector4 FaceTangentBack = new Vector4(1f, 0f, 0f, -1f);
	public static Vector4 FaceTangentUp = new Vector4(-1f, 0f, 0f, -1f);
	public static Vector4 FaceTangentDown = new Vector4(-1f, 0f, 0f, -1f);
	public static Vector4 FaceTangentRight = new Vector4(0f, 0f, 1f, -1f);
	public static Vector4 FaceTangentLeft = new Vector4(0f, 0f, -1f, -1f);

	private const float RGBAToFloatZConst = 0.0000153787f;
	private const float RGBAToFloatWConst = 0.0000000062273724f;


	//terminal velocity in m/s = sqrt((2 * objectMass * 9.81) / (1.18 * projectedArea * dragCoefficient));
	//projectedArea in m^2 (e.g 2m height * 0.5m width for human box = 1.0f)
	public static float CalculateTerminalVelocity(float objectMass, float dragCoefficient, float projectedArea)
	{
		// Example: mass 80, drag 1, area 1 gives 2·80·9.81 = 1569.6, divided by 1.18 is about
		// 1330, so about 36.5 m/s. A zero area or drag with positive mass divides by zero and
		// gives infinity.
		return Mathf.Sqrt(2f * objectMass * 9.81f / (1.18f * projectedArea * dragCoefficient));
	}


	public static Vector4 FloatToRGBA(float v)
	{
		Vector4 enc = new Vector4(1, ByteRangeToFloat, ByteRangeToFloat * ByteRangeToFloat, 1.6058138e+08f);
		// Each channel holds v times its scale, and the next lines keep only the fractional part.
		enc *= v;
		enc.x = enc.x - Mathf.Floor(enc.x);
		enc.y = enc.y - Mathf.Floor(enc.y);
		enc.z = enc.z - Mathf.Floor(enc.z);
		enc.w = enc.w - Mathf.Floor(enc.w);
		// Each channel subtracts the next channel's fraction scaled down by 1/255. For example, v
		// = 0.5 leaves x and y at 0.5 before this step, and x then becomes 0.5 - 0.5/255.
		enc.x -= enc.y * FloatToByteRange;
		enc.y -= enc.z * FloatToByteRange;
		enc.z -= enc.w * FloatToByteRange;
		enc.w -= enc.w * FloatToByteRange;
		return enc;
	}


	public static float RGBAToFloat(Vector4 enc)
	{
		Vector4 dec = new Vector4(1, FloatToByteRange, RGBAToFloatZConst, RGBAToFloatWConst);
		// The dot product weights each channel by its own factor and sums the results.
		return Vector4.Dot(enc, dec);
	}


	/// <summary>
	/// vec is a struct copy, so the caller's vector is not changed. For example, (1.5, -0.5, 2)
	/// becomes (1, -1, 2).
	/// </summary>
	public static Vector3 FloorVector3(Vector3 vec)
	{
		vec.x = Mathf.Floor(vec.x);
		vec.y = Mathf.Floor(vec.y);
		vec.z = Mathf.Floor(vec.z);

		return vec;
	}
}

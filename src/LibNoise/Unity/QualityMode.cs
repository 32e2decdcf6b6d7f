/*
 * Three quality modes, Low, Medium and High, valued 0 to 2 in order.
 */
namespace LibNoise.Unity
{
	public enum QualityMode
	{
		Low,
		Medium,
		High
	}
}

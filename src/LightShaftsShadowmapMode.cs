using UnityEngine;

/// <summary>
/// LightShafts options shadowmap mode.
/// </summary>
public enum LightShaftsShadowmapMode
{
	/// <summary>
	/// First member, value 0, so an unset mode reads as Dynamic.
	/// </summary>
	Dynamic,
	Static
}

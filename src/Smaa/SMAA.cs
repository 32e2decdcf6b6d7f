namespace Smaa {
	using UnityEngine;

	public enum EdgeDetectionMethod {
		/// <summary>
		/// Numbering starts at 1, so default(EdgeDetectionMethod) is 0 and matches no member.
		/// </summary>
		Luma = 1,
		Color = 2,
		Depth = 3,
	};

	/// <summary>
	/// Off is 0, so an unset DebugPass means no debug pass.
	/// </summary>
	public enum DebugPass {
		Off = 0,
		Edges = 1,
		Weights = 2,
	};

	public enum QualityPreset {
		Low = 0,
		Medium = 1,
		High = 2,
		Ultra = 3,
		/// <summary>
		/// Custom is 4, after the four fixed presets.
		/// </summary>
		Custom = 4,
	};

	/// <summary>
	/// Handling of precision mode while using SMAA in an HDR context.
	/// </summary>
	/// <remarks>
	/// It's NEVER recommended to enable HDR directly on the source camera,
	/// always make use of SMAA post processing effect as it's made
	/// to handle HDR color workflow to maintain highest quality.
	///  </remarks>
	public enum HDRMode
	{
		/// <summary>
		/// Leverage precision mode from source camera.
		/// </summary>
		Auto = 0,
		/// <summary>
		/// Force HDR, make use of HDR intermediate render target 
		/// to maintain HDR color
		/// </summary>
		On = 1,
		/// <summary>
		/// Force LDR, RGBA encoding will be used to maintain 
		/// pseudo HDR look.
		/// </summary>
		Off = 2
	}
}

namespace PellaLor.Enterprise.Windows.Controls {
	/// <summary>
	/// Specifies the rendering style for a ConnectionFunnel, SourceFunnel or
	/// DestinationFunnel control.
	/// </summary>
	public enum ActivityRenderStyle {
		/// <summary>
		/// Specifies the rendering style.
		/// </summary>
		GradientSolid,
		/// <summary>
		/// Specifies the rendering style.
		/// </summary>
		GradientBlocks,
		/// <summary>
		/// Specifies the rendering style.
		/// </summary>
		Solid,
		/// <summary>
		/// Specifies the rendering style.
		/// </summary>
		Blocks
	}
}

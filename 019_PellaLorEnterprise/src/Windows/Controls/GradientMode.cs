namespace PellaLor.Enterprise.Windows.Controls {
	/// <summary>
	/// Specifies the mode of a gradient. Used by PinBallControl, SourceFunnel,
	/// ConnectionFunnel and DestinationFunnel.
	/// </summary>
	public enum GradientMode {
		/// <summary>
		/// Indicates a top to bottom gradient.
		/// </summary>
		Vertical,
		/// <summary>
		/// Indicates a gradient falling from the top and bottom to the center of the solid.
		/// </summary>
		VerticalCenter,
		/// <summary>
		/// Indicates a left to right gradient.
		/// </summary>
		Horizontal,
		/// <summary>
		/// Indicates a gradient falling from the left and right to the center of the solid.
		/// </summary>
		HorizontalCenter,
		/// <summary>
		/// Indicates a top left to bottom right gradient.
		/// </summary>
		Diagonal
	}
}

namespace PellaLor.Enterprise.Windows.Controls {
	/// <summary>
	/// Specifies the image wrapping style for a ConnectionFunnel, SourceFunnel or
	/// DestinationFunnel control.
	/// </summary>
	public enum WrapStyle {
		/// <summary>
		/// Specifies that when the center of the image is reached, the rest of the 
		/// activity will fit around the curve of the image.
		/// </summary>
		Wrap,
		/// <summary>
		/// Specifies that when the center of the image is reached, the rest of the 
		/// activity will go through it. Similar to a 2D pin ball table. Produces a 
		/// cool effect.
		/// </summary>
		Rebound
	}
}

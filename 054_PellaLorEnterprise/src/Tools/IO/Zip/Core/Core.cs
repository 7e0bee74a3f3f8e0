using System.IO;
using ICSharpCode.SharpZipLib.Core;

namespace PellaLor.Enterprise.Tools.IO.Zip.Core
{
	#region Delegates

	/// <summary>
	/// Directory filter method
	/// </summary>
	/// <param name="Sender">The source of the event</param>
	/// <param name="e">The <see cref="DirectoryEventArgs">event arguments</see>.</param>
	public delegate void ProcessDirectoryDelegate(object Sender, DirectoryEventArgs e);

	/// <summary>
	/// File filter method
	/// </summary>
	/// <param name="sender">The source of the event</param>
	/// <param name="e">The <see cref="ScanEventArgs">event arguments</see>.</param>
	public delegate void ProcessFileDelegate(object sender, ScanEventArgs e);

	/// <summary>
	/// Directory failure handler
	/// </summary>
	/// <param name="sender">The source of the event</param>
	/// <param name="e">The <see cref="ScanFailureEventArgs">args</see> for this event.</param>
	public delegate void DirectoryFailureDelegate(object sender, ScanFailureEventArgs e);

	/// <summary>
	/// File Failure handler
	/// </summary>
	/// <param name="sender">The source of the event</param>
	/// <param name="e">The <see cref="ScanFailureEventArgs">args</see> for this event.</param>
	public delegate void FileFailureDelegate(object sender, ScanFailureEventArgs e);



	#endregion

	#region INameTransform Interface

	/// <summary>
	/// INameTransform defines how file system names are tranformed for use in archives, or vice versa.
	/// </summary>
	public interface INameTransform
	{
		/// <summary>
		/// Given a file name determine the transformed value.
		/// </summary>
		/// <param name="name">The name to transform.</param>
		/// <returns>The tramsformed file name.</returns>
		string TransformFile(string name);

		/// <summary>
		/// Given a directory name determine the transformed value.
		/// </summary>
		/// <param name="name">The name to transform.</param>
		/// <returns>The transformed directory name</returns>
		string TransformDirectory(string name);
	}

	#endregion

	#region IScanFilter Interface

	/// <summary>
	/// Scanning filters support
	/// </summary>
	public interface IScanFilter
	{
		/// <summary>
		/// Test a name to see if it 'matches' the filter.
		/// </summary>
		/// <param name="name">The name to test.</param>
		/// <returns>Returns true if the name matches; otherwise false</returns>
		bool IsMatch(string name);
	}
	#endregion
}

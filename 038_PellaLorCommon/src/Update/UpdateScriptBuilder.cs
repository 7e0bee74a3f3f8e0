using System;
using System.Text;

namespace PellaLor.Common.Update
{
	/// <summary>
	/// Builds the command script that the out-of-process engine runs to install updates.
	/// </summary>
	public sealed class UpdateScriptBuilder
	{
		#region members
		private readonly StringBuilder _script = new StringBuilder(256);
		#endregion

		#region methods
		/// <summary>
		/// Adds a line that runs a file with arguments, for example "C:\u.msi" /ISUPGRADE /s.
		/// The file path is quoted so that paths with spaces stay whole.
		/// </summary>
		public void AddRunFileCommand(string filePath, params string[] arguments)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				throw new ArgumentNullException("filePath");
			}

			_script.Append('"').Append(filePath).Append('"');
			if (arguments != null)
			{
				foreach (string argument in arguments)
				{
					if (!string.IsNullOrEmpty(argument))
					{
						_script.Append(' ').Append(argument);
					}
				}
			}
			_script.Append("\r\n");
		}

		/// <summary>
		/// Gets the script text.
		/// </summary>
		public override string ToString()
		{
			return _script.ToString();
		}
		#endregion
	}
}

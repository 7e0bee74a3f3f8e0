using System;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Interop.Win32;

namespace PellaLor.Common.Platform
{
	/// <summary>
	/// Resets the date so a later write would reopen the file.
	/// </summary>
	public static class EnvironmentEx
	{
		#region Private members

		// Used by "Is64BitMachine"
		private static TriState _is64BitMachine = TriState.Unknown;

		/// <summary>
		/// Stores the processor count
		/// </summary>
		private static readonly Int32 _processorCount = Environment.ProcessorCount;

		/// <summary>
		/// True if this is a multiprocessor host
		/// </summary>
		private static readonly Boolean _isMultiprocessor = ( 1 != Environment.ProcessorCount );

		/// <summary>
		/// True if TCP network stack supports SIO_LOOPBACK_FAST_PATH
		/// </summary>
		private static readonly Boolean _supports_SIO_LOOPBACK_FAST_PATH = InitializeSupports_SIO_LOOPBACK_FAST_PATH();

		#endregion

		#region Read-only properties

		/// <summary>
		/// Gets the value of whether <see cref="IntPtr.Size"/> equals <c>8</c>
		/// </summary>
		public static Boolean Is64BitMode
		{
			get
			{
				return ( 8 == IntPtr.Size );
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// True only when configuration allows it and the detected OS is Windows 8, Server 2012 or
		/// newer; Unknown yields false.
		/// </summary>
		private static Boolean InitializeSupports_SIO_LOOPBACK_FAST_PATH()
		{
			if( Configuration.Supports_SIO_LOOPBACK_FAST_PATH )
			{
				switch( OSInfoEx.GetOperatingSystemType() )
				{
					case OperatingSystemVersionEnum.Windows8:
					case OperatingSystemVersionEnum.Windows10:
					case OperatingSystemVersionEnum.Windows2012:
					case OperatingSystemVersionEnum.Windows8_1:
					case OperatingSystemVersionEnum.Windows2012R2:
					case OperatingSystemVersionEnum.Windows2016:
					case OperatingSystemVersionEnum.Windows2019:
						return true;
					default:
						break;
				}
			}
			return false;
		}

		#endregion
	}
}

using System;
using PellaLor.Common.Datatypes;
using PellaLor.Common.UserDirectory;

namespace PellaLor.SMTP.UserDirectory
{
	/// <summary>
	/// Implements a provider for usergroups (policies) for SMTP.
	/// </summary>
	/// <remarks>
	/// <para>
	/// <b>Revision Information:</b><br/>
	/// <b>Since:</b> 3.1.0 (June 21, 2005)<br/>
	/// <b>Revision:</b> 1
	/// </para>
	/// </remarks>
	internal sealed class SMTPUsergroupDirectoryProvider : IObjectProvider<IUsergroupDirectory>, IUsergroupDirectoryProvider
	{
		#region Fields

		/// <summary>
		/// Global shared singleton instance.
		/// </summary>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.0.0 (March 23, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		private IUsergroupDirectory _instance;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="SMTPUsergroupDirectoryProvider"/> class.
		/// </summary>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 3.1.0 (June 21, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		internal SMTPUsergroupDirectoryProvider()
		{
			// The directory is created once here; Current returns this same instance until
			// Dispose.
			_instance = new SMTPUsergroupDirectory();
		}

		/// <summary>
		/// Releases all unmanaged resources before the instance is reclaimed by garbage collection.
		/// </summary>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.6.0 (October 25, 2006)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		~SMTPUsergroupDirectoryProvider()
		{
			// The finalizer does the same as Dispose: it only drops the directory reference.
			Dispose(false);
		}

		#region Properties

		/// <summary>
		/// Gets the singleton instance provided.
		/// </summary>
		/// <value>The singleton instance provided.</value>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.0.0 (March 23, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public IUsergroupDirectory Current
		{
			get
			{
				return _instance;
			}
		}

		/// <summary>
		/// Gets the singleton dispose strategy.
		/// </summary>
		/// <value>The singleton dispose strategy.</value>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.0.0 (March 23, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public SingletonDisposeStrategyEnum DisposeStrategy
		{
			get
			{
				// The strategy is fixed at adExplicit and does not depend on the instance's state.
				return SingletonDisposeStrategyEnum.adExplicit;
			}
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.1.2 (April 13, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public void Dispose()
		{
			Dispose(true);
			// Dispose(true) has already run, so finalization is suppressed to keep the finalizer
			// from running Dispose again.
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		/// <param name="disposing">
		/// <c>true</c> to dispose.
		/// </param>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.0.0 (March 23, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		private void Dispose(bool disposing)
		{
			// Only the reference is dropped; the SMTPUsergroupDirectory itself is not disposed
			// here. Afterwards Current returns null.
			_instance = null;
		}
		#endregion
	}
}

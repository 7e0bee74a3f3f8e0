/*
 * Keeps one usergroup directory, built by the subclass factory in the constructor and exposed as
 * Current, and disposes it together with the provider.
 */
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.UserDirectory;

namespace PellaLor.Enterprise.UserDirectory
{
	internal abstract class EnterpriseUsergroupDirectoryProvider :
		ExDisposable,
		IUsergroupDirectoryProvider
	{
		private IUsergroupDirectory _instance = null;

		protected abstract IUsergroupDirectory CreateUsergroupDirectoryInstance();

		#region ctor
		protected EnterpriseUsergroupDirectoryProvider()
		{
			// The abstract factory runs before the subclass constructor body, so fields the
			// subclass sets in its own constructor are not yet assigned here.
			_instance = CreateUsergroupDirectoryInstance();
		}
		#endregion

		#region protected interface

		#region protected functions
		/// <summary>
		/// The previous instance is not disposed here.
		/// </summary>
		protected void SetUsergroupDirectoryInstance(IUsergroupDirectory instance)
		{
			_instance = instance;
		}
		#endregion // protected functions

		#endregion

		#region IObjectProvider<IUsergroupDirectory> Members
		public IUsergroupDirectory Current
		{
			get { return _instance; }
		}
		#endregion

		#region ISingleton Members
		public SingletonDisposeStrategyEnum DisposeStrategy
		{
			get { return SingletonDisposeStrategyEnum.Dispose; }
		}
		#endregion

		#region ExDisposable
		protected override void Dispose(bool disposing)
		{
			if (disposing && _instance != null)
			{
				_instance.Dispose();
				_instance = null;
			}
		}
		#endregion
	}
}

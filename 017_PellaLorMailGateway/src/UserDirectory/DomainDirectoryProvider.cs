/*
 * Owns the single DomainDirectory instance and keeps it in step across a cluster. It listens on
 * one cluster object key and reloads the directory's domains whenever that key is reported as
 * updated. It also stamps the same key on every domain saved or deleted through its static
 * methods, so storage changes and reloads meet on that one key.
 */
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Data;
using PellaLor.MailGateway.Data;

namespace PellaLor.MailGateway.UserDirectory
{
	#region IDomainDirectoryProvider Interface
	internal sealed class DomainDirectoryProvider : ClusterAwareObject, IObjectProvider<IDomainDirectory>, ISingleton
	{
		#region Variables
		private readonly DomainDirectory _domainDirectory;
		private const string CLUSTEROBJECTKEY = "5bd9339f0aa54db581ff13069b79249e";
		#endregion

		#region Constructors
		internal DomainDirectoryProvider()
		{
			_domainDirectory = new DomainDirectory();
		}
		#endregion

		#region IDomainDirectoryProvider Members

		public IDomainDirectory Current
		{
			get { return _domainDirectory; }
		}

		#endregion

		#region ISingleton Members

		public SingletonDisposeStrategyEnum DisposeStrategy
		{
			get { return SingletonDisposeStrategyEnum.NoReferences; }
		}

		#endregion

		#region ClusterAwareObject

		public override string[] ClusterObjectKeys
		{
			get
			{
				return
					new string[]  {
						CLUSTEROBJECTKEY
					};
			}
		}

		/// <summary>
		/// Reloads the whole domain list rather than only the changed domain. The key argument is
		/// not inspected because only one key is registered.
		/// </summary>
		public override void OnClusterObjectUpdateCallback(string clusterObjectKey)
		{
			_domainDirectory.LoadDomains();
		}
		#endregion

		#region Methods

		internal static void SaveToStore(IDomain domain)
		{
		    MailGatewayDataManager.Current.SetDomainInformation(new ClusterAwareData<IDomain>(domain, CLUSTEROBJECTKEY));
		}

		internal static void DeleteFromStore(IDomain domain)
		{
		    MailGatewayDataManager.Current.DeleteDomain(new ClusterAwareData<IDomain>(domain, CLUSTEROBJECTKEY));
		}
		#endregion
	}
	#endregion
}

#if !COMMUNITY
namespace PellaLor.Enterprise.License
{
    using PellaLor.Common;
    using PellaLor.Common.Datatypes;

    internal abstract class EnterpriseLicenseManagementProvider : ExDisposable, IObjectProvider<EnterpriseLicenseManagement>, ISingleton
    {
        private EnterpriseLicenseManagement _instance;

        protected abstract EnterpriseLicenseManagement CreateInstance();

        protected EnterpriseLicenseManagementProvider()
        {
            SingletonDisposer.Current.Register(this);
            _instance = CreateInstance();
        }

        public EnterpriseLicenseManagement Current
        {
            get { return _instance; }
        }

        protected override void Dispose(bool disposing)
        {
            if (_instance != null)
            {
                _instance.Dispose();
                _instance = null;
            }
        }

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.SmartSingletonDisposer; }
        }
    }
}
#endif

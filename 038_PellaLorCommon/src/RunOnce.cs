using System;
using System.Globalization;
using System.Runtime.InteropServices;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Common
{
    /// <summary>
    /// Base of a product's run-once steps: numbered update steps (0, 1, 2 …) that run once per
    /// installation. The number of the next step is kept in the product's database, so a step that
    /// has run is not run again at the next start.
    /// </summary>
    [ComVisible(false)]
    public abstract class RunOnce : IRunOnce
    {
        private const string CONFIGURATION_KEY = "Global\\RunOnce";
        private const string CONFIGURATION_NAME = "NextVersion";

        protected RunOnce()
        {
        }

        /// <summary>
        /// Gets the data provider that keeps the number of the next step.
        /// </summary>
        protected abstract IDataProvider GetDataProvider();

        /// <summary>
        /// Runs the step with the given number.
        /// </summary>
        /// <returns>False if there is no step of that number, which ends the run.</returns>
        protected abstract bool Execute(int iRunOnceVersion);

        /// <summary>
        /// Runs the steps from the stored next number on, until a number has no step, and stores
        /// the number after each step that ran.
        /// </summary>
        public void Execute()
        {
            IDataProvider provider = GetDataProvider();

            int version = 0;
            object stored = provider.GetConfigurationValue(CONFIGURATION_KEY, CONFIGURATION_NAME);
            if (stored != null)
            {
                version = Convert.ToInt32(stored, CultureInfo.InvariantCulture);
            }

            while (Execute(version))
            {
                version++;
                provider.SetConfigurationValue(CONFIGURATION_KEY, CONFIGURATION_NAME, version);
            }

            if (ActivityLog.Enabled)
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Information, "RunOnce completed up to version " + version.ToString(CultureInfo.InvariantCulture));
        }
    }
}

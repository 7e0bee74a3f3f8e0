using System.Security;
using System.Web;

namespace PellaLor.Exchange.License.TestCases
{
	/// <summary>
    /// License management without timer, startup and user disabling, used by the license management test.
	/// </summary>
	internal sealed class ExchangeLicenseManagementTest : ExchangeLicenseManagement
	{
        /// <summary>
        /// Test variant of the license management: it skips the timer, startup and user disabling
        /// so the diagnostic can drive login and license retrieval itself.
        /// </summary>
        internal ExchangeLicenseManagementTest()
		{
        }

        public override void Start()
        {
        }

        protected override void RestartTimer()
        {
        }

        /// <summary>
        /// Exposes the protected login counters so the license test can report them.
        /// </summary>
        public byte TestGetLoginSystemSuccessCount()
        {
            return base.GetLoginSystemSuccessCount();
        }

        public uint TestGetLoginSystemErrorCount()
        {
            return base.GetLoginSystemErrorCount();
        }

        protected override void DisableAllUsers()
        {
        }
	}
}

using PellaLor.Common.Platform;
using PellaLor.Common.Datatypes;

namespace PellaLor.SMTP.Platform
{
	/// <summary>
	/// Singleton resolver for the SMTP product host type, i.e. what the current product is.
	/// </summary>
	internal sealed class SMTPProductHostTypeResolverSingleton : ProductHostTypeResolver
	{
		private readonly ProductHostTypeEnum _productHostType;

		/// <summary>
		/// Fixed at construction, so this resolver always reports SMTP.
		/// </summary>
		internal SMTPProductHostTypeResolverSingleton()
		{
			_productHostType=ProductHostTypeEnum.SMTP;
		}

		public override ProductHostTypeEnum ProductHostType
		{
			get
			{
				return _productHostType;
			}
		}

		/// <summary>
		/// Holds no resources, so disposing does nothing here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
		}
	}
}

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Hands out the process's updater of the product, its modules and the antivirus definitions, made on first use.
	/// </summary>
	public sealed class UpdaterFactory
	{
		private static Updater _updater;

		private UpdaterFactory()
		{
		}

		public static IUpdater GetUpdater()
		{
			lock (typeof(UpdaterFactory))
			{
				if (_updater == null)
				{
					_updater = new Updater();
				}
				return _updater;
			}
		}
	}
}

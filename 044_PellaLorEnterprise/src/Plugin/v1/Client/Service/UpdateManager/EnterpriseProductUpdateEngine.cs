/*
 * Turns a product's update file list into one install step of an update script. The first file
 * that is not deleted and is an MSI is added as a run-file command with the arguments "/ISUPGRADE"
 * and "/s".
 */
using System.Collections.Generic;
using PellaLor.Common.Update;
using PellaLor.Common.Datatypes;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.UpdateManager
{
	public sealed class EnterpriseProductUpdateEngine : ProductUpdateEngine
	{
		#region C# Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="EnterpriseProductUpdateEngine"/> class.
        /// </summary>
        internal EnterpriseProductUpdateEngine() : base()
        {
            ;
        }
		#endregion C# Constructors

		#region Public Methods (1)

		public override void CreateUpdateScriptCallback(UpdateScriptBuilder updateScript
			, List<ProductUpdateFileInfo> fileList, out bool success)
		{
			// success starts false and becomes true only when an MSI command is added, so an empty
			// list or one without a live MSI reports failure. The break means only the first such
			// MSI is scheduled.
			success = false;

			if (fileList.Count != 0)
			{
				foreach (ProductUpdateFileInfo file in fileList)
				{
					if (!file.IsDeleted)
					{
						if (file.IsMSI)
						{
							updateScript.AddRunFileCommand(file.FullPath, "/ISUPGRADE", "/s");

							success = true;

							break;
						}
					}
				}
			}
		}
		#endregion Public Methods
	}
}

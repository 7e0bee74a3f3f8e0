using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Enterprise.Data
{
	/// <summary>
	/// The product keys the engine's administration hands the administration site (IAdminInteraction.GetProductKeys). Its
	/// typed tables come from a schema that is not in the tree and no class of the line reads them, so it is a plain data set
	/// of the tables the engine fills.
	/// </summary>
	[Serializable]
	public class ProductKeys : DataSet
	{
		public ProductKeys()
		{
			DataSetName = "ProductKeys";
		}

		protected ProductKeys(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}

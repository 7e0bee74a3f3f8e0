/*
 * Holds mail-enabled entities in a list with fast serialization support; the constructors only
 * forward to the base list for the empty, sized, copied, reader-based and runtime-deserialization
 * cases.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using PellaLor.Common.IO.Serialization;

using PellaLor.Common.Plugin.v1.UserDirectory;


namespace PellaLor.Exchange.UserDirectory
{
	[Serializable()]
	public sealed class ExchangeMailEnabledEntityList : FastSerializableList<IPluginMailEnabledEntity>
	{
		public ExchangeMailEnabledEntityList()
		{
		}

		public ExchangeMailEnabledEntityList(Int32 capacity)
			: base(capacity)
		{
		}

		public ExchangeMailEnabledEntityList(IEnumerable<IPluginMailEnabledEntity> collection)
			: base(collection)
		{
		}

		public ExchangeMailEnabledEntityList(SerializationReader reader) : base(reader)
		{
		}

		ExchangeMailEnabledEntityList(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}



		/// <summary>
		/// Searches the list in order and returns the first entity whose UniqueID equals the given
		/// ID.
		/// </summary>
		public IPluginMailEnabledEntity GetUniqueMailEnabledEntity(Guid uniqueID)
		{
			return (base.Find(delegate(IPluginMailEnabledEntity entity)
			{
				return (entity.UniqueID.Equals(uniqueID));
			}));
		}
	}
}

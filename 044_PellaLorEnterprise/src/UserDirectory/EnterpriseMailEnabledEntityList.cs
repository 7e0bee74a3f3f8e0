/*
 * A serializable list of mail-enabled entities built on FastSerializableList. It offers
 * constructors for an empty list, a given capacity, a copy of a sequence, a SerializationReader
 * and runtime serialization. It also adds a lookup by unique ID.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Enterprise.UserDirectory
{
    [Serializable]
    public sealed class EnterpriseMailEnabledEntityList : FastSerializableList<IPluginMailEnabledEntity>
    {
        public EnterpriseMailEnabledEntityList()
        {
        }

        public EnterpriseMailEnabledEntityList(int capacity)
            : base(capacity)
        {
        }

        public EnterpriseMailEnabledEntityList(IEnumerable<IPluginMailEnabledEntity> collection)
            : base(collection)
        {
        }

        public EnterpriseMailEnabledEntityList(SerializationReader reader)
            : base(reader)
        {
        }


        /// <summary>
        /// Private constructor used by runtime serialization when an instance is restored.
        /// </summary>
        private EnterpriseMailEnabledEntityList(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context


            )
            : base(info, context)
        {
        }


        /// <summary>
        /// Returns the first entity whose UniqueID equals the given ID, found by a linear search.
        /// </summary>
        public IPluginMailEnabledEntity GetUniqueMailEnabledEntity(Guid uniqueID)
        {
            return this.Find(entity => entity.UniqueID.Equals(uniqueID));
        }
    }
}

/*
 * Pairs a user's Guid from column 0 with an integer post-processing type from column 1, both read
 * as typed values without null checks; both fields are readonly after construction.
 */
using System;
using System.Data;

namespace DalveNia.Entities.Sem4
{
    public class UserPostProcessingType : DomainBase
    {
        private readonly Guid _uniqueUserID;
        private readonly int _postProcessingType;

        public UserPostProcessingType(IDataRecord myReader)
            : base()
        {
            _uniqueUserID = myReader.GetGuid(0);
            _postProcessingType = myReader.GetInt32(1);
        }

        public Guid UniqueUserID { get { return _uniqueUserID; } }

        public int ProcessingType { get { return _postProcessingType; } }
    }
}

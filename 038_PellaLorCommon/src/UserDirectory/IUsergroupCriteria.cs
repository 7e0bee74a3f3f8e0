/*
 * Predicate, serializable in binary and JSON form, whose Evaluate decides whether a given value
 * meets a usergroup's criteria.
 */
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.UserDirectory
{
  public interface IUsergroupCriteria : IFastSerializableObject,
    IJSONSerializableObjectWithSurrogate
  {
    bool Evaluate(object value);
  }
}

/*
 * Lets the fast serializer read legacy MailGatewayActiveDirectoryUsergroupCriteriaEx data and hand
 * back an EnterpriseActiveDirectoryUsergroupCriteriaEx instead. Writing still uses the legacy
 * object's own SerializeObjectData. Reading deserializes the legacy object, copies its
 * LDAPCriterias across and translates its evaluation type member by member.
 */
using System;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.MailGateway.UserDirectory.ActiveDirectory.Obsolete
{
  [System.Obsolete]
  public sealed class MailGatewayActiveDirectoryUsergroupCriteriaExFastSerializationTypeSurrogate : IFastSerializationTypeSurrogate
  {
    #region Constructors

    public MailGatewayActiveDirectoryUsergroupCriteriaExFastSerializationTypeSurrogate()
    {
    }

    #endregion

    #region IFastSerializationTypeSurrogate Members

    public Boolean SupportsType(Type type)
    {
      // Matches the exact legacy type only.
      return type == typeof(MailGatewayActiveDirectoryUsergroupCriteriaEx);
    }

    public void Serialize(SerializationWriter writer, Object value)
    {
      if (value is MailGatewayActiveDirectoryUsergroupCriteriaEx)
      {
        (value as MailGatewayActiveDirectoryUsergroupCriteriaEx).SerializeObjectData(writer);
      }
      else
      {
        // Anything else is rejected with the surrogate and value types in the message.
        throw new InvalidOperationException(String.Format("{0} does not support Type: {1}", this.GetType(), value.GetType()));
      }
    }

    public Object Deserialize(SerializationReader reader, Type type)
    {
      if (type == typeof(MailGatewayActiveDirectoryUsergroupCriteriaEx))
      {
        // The legacy instance only carries the stream data and is dropped once its values are
        // copied to the enterprise object.
        MailGatewayActiveDirectoryUsergroupCriteriaEx mailGatewayActiveDirectoryUsergroupCriteriaEx = new MailGatewayActiveDirectoryUsergroupCriteriaEx();
        mailGatewayActiveDirectoryUsergroupCriteriaEx.DeserializeObjectData(reader);
        EnterpriseActiveDirectoryUsergroupCriteriaEx enterpriseActiveDirectoryUsergroupCriteriaEx = new EnterpriseActiveDirectoryUsergroupCriteriaEx();
        // LDAPCriterias is assigned as it is, with no conversion.
        enterpriseActiveDirectoryUsergroupCriteriaEx.LDAPCriterias = mailGatewayActiveDirectoryUsergroupCriteriaEx.LDAPCriterias;

        // Enum members are mapped by name; a value outside these three cases matches no branch and
        // leaves the enterprise object's EvaluationType at whatever its constructor set.
        switch (mailGatewayActiveDirectoryUsergroupCriteriaEx.EvaluationType)
        {
          case MailGatewayActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.None:
            enterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationType = EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.None;
            break;
          case MailGatewayActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.EndsWith:
            enterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationType = EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.EndsWith;
            break;
          case MailGatewayActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.Equals:
            enterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationType = EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.Equals;
            break;
        }

        return enterpriseActiveDirectoryUsergroupCriteriaEx;
      }
      else
      {
        throw new InvalidOperationException(String.Format("{0} does not support Type: {1}", this.GetType(), type));
      }
    }

    /// <summary>
    /// Does nothing; registration is not handled here.
    /// </summary>
    public void RegisterSerializationSurrogate()
    {
    }

    #endregion
  }
}

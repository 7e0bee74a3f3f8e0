/*
 * Lists the kinds of update release, serialized to XML under a fixed namespace.
 */
namespace PellaLor.Enterprise.Web.SEMConnect
{
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
	public enum UpdateTypeEnum
	{
		Release,
		ReleaseCandidate,
		Beta
	}
}

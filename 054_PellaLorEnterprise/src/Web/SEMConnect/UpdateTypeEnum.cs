/*
 * Lists update kinds, Release 0, ReleaseCandidate 1 and Beta 2, which are serialized by name under
 * the attribute's XML namespace.
 */
using System.Xml.Serialization;

namespace PellaLor.Enterprise.Web.SEMConnect
{
	/// <summary>
	/// Description of UpdateTypeEnum
	/// </summary>
	[XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
	public enum UpdateTypeEnum : int
	{
		Release				= 0,
		ReleaseCandidate	= 1,
		Beta				= 2
	}
}

/*
 * Lists product kinds for XML serialization; each upgrade is its product's value plus one
 * (OWAToolbar 4, OWAToolbarUpgrade 5), so every odd value is an upgrade.
 */
using System.Xml.Serialization;

namespace PellaLor.Enterprise.Web.SEMConnect
{
	/// <summary>
	/// Description of ProductTypeEnum
	/// </summary>
	[XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
	public enum ProductTypeEnum : int
	{
		SEM					= 0,
		SEMUpgrade			= 1,
		Core				= 2,
		CoreUpgrade			= 3,
		OWAToolbar			= 4,
		OWAToolbarUpgrade	= 5,
		SEMToolbar			= 6,
		SEMToolbarUpgrade	= 7
	}
}

/*
 * Empty class that inherits the members of __Global and adds none of its own.
 */
namespace SBOCSPCommon
{
using System.Runtime.InteropServices;
using SBCrypto;
using SBRDN;
using SBRDNUtils;
using SBConstants;
using SBASN1Tree;
using SBUtils;
using SBStrUtils;

[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)] 
public class Unit : __Global
{
}

}

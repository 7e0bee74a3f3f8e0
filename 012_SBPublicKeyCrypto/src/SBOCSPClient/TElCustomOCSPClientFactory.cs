/*
 * Abstract factory contract: a subclass says whether it handles a location URI and supplies an
 * OCSP client instance.
 */
namespace SBOCSPClient
{
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBOCSPCommon;

[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
public abstract class TElCustomOCSPClientFactory
{
    public abstract bool SupportsLocation(String URI);
    public abstract TElOCSPClient GetClientInstance();
}

}

/*
 * Holds an OCSP responder identity in two forms: a relative distinguished name and a SHA-1 key
 * hash. The name object is created in the constructor and exposed through a read-only property, so
 * callers fill it in place. The hash is a plain array. Clear empties both without replacing the
 * name object. Disposal frees the name only when Disposing is true.
 */
namespace SBOCSPClient
{
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBStrUtils;

using SBRDN;
using SBConstants;

using SBOCSPCommon;

[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
public class TElOCSPResponderID : TSBDisposableBase
{

    protected internal TElRelativeDistinguishedName FName;
    protected internal byte[] FSHA1KeyHash;
    protected override void Dispose(Boolean Disposing) {
        if (!IsDisposed) {
            try {
                if (Disposing) {
                    // FreeAndNil goes through a temporary object variable, and the cast back
                    // leaves FName null.
                    Object o1 = FName;SBUtils.__Global.FreeAndNil(ref o1);FName = o1 as TElRelativeDistinguishedName;
                }
            } finally {
                base.Dispose(Disposing);
            }
        }
    }
    
    public TElOCSPResponderID()  {
        FName = new TElRelativeDistinguishedName();
    }

    public void Clear() {
        FSHA1KeyHash = SBUtils.__Global.EmptyBuffer;
        Name.Clear();
    }
    
    public TElRelativeDistinguishedName Name { get { return FName; } }
    /// <summary>
    /// The setter stores the caller's array reference itself.
    /// </summary>
    public byte[] SHA1KeyHash { get { return FSHA1KeyHash; } set { FSHA1KeyHash = value; } }
}

}

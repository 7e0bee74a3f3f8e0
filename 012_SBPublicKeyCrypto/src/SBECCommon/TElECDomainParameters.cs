/*
 * Holds the parameters of an elliptic-curve domain as byte arrays and integers, and fills them
 * either from a built-in table of named curves or one value at a time through properties. Setting
 * Curve or CurveOID records the curve and runs SetupCurveParameters, which assigns Field,
 * FieldType, P and the remaining values through the same property setters a caller would use.
 * Those setters keep the binary-field description in step: assigning P under a binary field type
 * derives M and K1..K3 from it, and assigning M or any K rebuilds P. A, B, X and Y are parsed with
 * the current length of P, so P must be in place before them. Check then reports whether a full
 * set of values is present.
 */
using SBAlgorithmGlobals;
using SBArray;
using SBASN1;
using SBBinaryReader;
using SBBinaryWriter;
using SBConstants;
using SBECMath;
using SBError;
using SBHashFunction;
using SBHashFunctionDecL;
using SBLKIF;
using SBMath;
using SBNickname;
using SBPublicKeyAlgorithm;
using SBSHAKEExt;
using SBSimpleBinaryKeyIntfs;
using SBTypedKeyIntfs;
using SBUtils;
using SBVCL;
using SBX509;
using SBX509Ext;

namespace SBECCommon {
/// <summary>
/// Values are mostly stored as given. Apart from the lookups in SetField and SetupCurveParameters
/// and the non-negative test on K1..K3, nothing is validated until Check is called.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class TElECDomainParameters {
	/// <summary>
	/// Field type codes. Reset starts at FieldTypeUnknown, which Check rejects, and only
	/// FieldTypeBinary changes how P, M and K1..K3 interact.
	/// </summary>
	private const int FieldTypeUnknown = 24576;
	private const int FieldTypePrime = 24577;
	private const int FieldTypeBinary = 24578;

	/// <summary>
	/// Field identifiers. SetField gives every one except FieldCustom a fixed P and field type,
	/// while FieldCustom leaves both untouched. Check accepts any Field value from FieldCustom
	/// through FieldB571.
	/// </summary>
	private const int FieldCustom = 24832;
	private const int FieldP192 = 24833;
	private const int FieldP224 = 24834;
	private const int FieldP256 = 24835;
	private const int FieldP384 = 24836;
	private const int FieldP521 = 24837;
	private const int FieldB163 = 24838;
	private const int FieldB233 = 24839;
	private const int FieldB283 = 24840;
	private const int FieldB409 = 24841;
	private const int FieldB571 = 24842;

	/// <summary>
	/// Curve identifiers, each handled by a case in SetupCurveParameters. Check accepts any FCurve
	/// from CurveCustom through CurveGostXchB, comparing against the two ends rather than testing
	/// membership.
	/// </summary>
	private const int CurveCustom = 25088;
	private const int CurveSecp112r1 = 25089;
	private const int CurveSecp112r2 = 25090;
	private const int CurveSecp128r1 = 25091;
	private const int CurveSecp128r2 = 25092;
	private const int CurveSecp160k1 = 25093;
	private const int CurveSecp160r1 = 25094;
	private const int CurveSecp160r2 = 25095;
	private const int CurveSecp192k1 = 25096;
	private const int CurveSecp192r1 = 25097;
	private const int CurveSecp224k1 = 25098;
	private const int CurveSecp224r1 = 25099;
	private const int CurveSecp256k1 = 25100;
	private const int CurveSecp256r1 = 25101;
	private const int CurveSecp384r1 = 25102;
	private const int CurveSecp521r1 = 25103;
	private const int CurveSect113r1 = 25104;
	private const int CurveSect113r2 = 25105;
	private const int CurveSect131r1 = 25106;
	private const int CurveSect131r2 = 25107;
	private const int CurveSect163k1 = 25108;
	private const int CurveSect163r1 = 25109;
	private const int CurveSect163r2 = 25110;
	private const int CurveSect193r1 = 25111;
	private const int CurveSect193r2 = 25112;
	private const int CurveSect233k1 = 25113;
	private const int CurveSect233r1 = 25114;
	private const int CurveSect239k1 = 25115;
	private const int CurveSect283k1 = 25116;
	private const int CurveSect283r1 = 25117;
	private const int CurveSect409k1 = 25118;
	private const int CurveSect409r1 = 25119;
	private const int CurveSect571k1 = 25120;
	private const int CurveSect571r1 = 25121;
	/// <summary>
	/// The GOST identifiers form a second run after CurveSect571r1. Values between the two runs
	/// have no case in SetupCurveParameters and make it throw.
	/// </summary>
	private const int CurveGostTest = 25147;
	private const int CurveGostA = 25148;
	private const int CurveGostB = 25149;
	private const int CurveGostC = 25150;
	private const int CurveGostXchA = 25151;
	private const int CurveGostXchB = 25152;

	/// <summary>
	/// Backing arrays for A, B, P, N, X and Y, all empty after Reset and all required to be
	/// non-empty by Check. Only P is copied on assignment, because SetP clones it. The others keep
	/// the caller's array, so later changes to that array show through.
	/// </summary>
	internal byte[] FA;
	internal byte[] FB;
	internal byte[] FP;
	internal byte[] FN;
	/// <summary>
	/// Backing value for H. Reset sets it to 0 and Check does not look at it.
	/// </summary>
	internal  int FH;
	internal byte[] FX;
	internal byte[] FY;
	/// <summary>
	/// Cleared at the start of every SetupCurveParameters run, so curves without a Seed line end
	/// with an empty array. Check does not require it.
	/// </summary>
	internal byte[] FSeed;
	/// <summary>
	/// Current curve identifier, CurveCustom after Reset. SetCurve and SetCurveOID write it before
	/// the parameters are loaded.
	/// </summary>
	internal  int FCurve;
	/// <summary>
	/// Encoded identifier kept alongside FCurve. SetCurve looks it up from the identifier, and
	/// SetCurveOID stores a copy of the given buffer.
	/// </summary>
	internal byte[] FCurveOID;
	/// <summary>
	/// One of the field type codes, written straight through the FieldType property with no side
	/// effects. It must be set before P, M or K1..K3 for the binary-field logic in SetP and in the
	/// M and K setters to apply.
	/// </summary>
	internal  int FFieldType;
	/// <summary>
	/// Field identifier. SetField assigns it last, after any FieldType and P that the identifier
	/// implies.
	/// </summary>
	internal  int FField;
	/// <summary>
	/// Together with FM, these are derived from P when a binary P is assigned. In the other
	/// direction, they rebuild P when one of them is assigned under a binary field type.
	/// </summary>
	internal  int FK1;
	internal  int FK2;
	internal  int FK3;
	/// <summary>
	/// For a binary field type this is also the value FieldBits reports.
	/// </summary>
	internal  int FM;

	/// <summary>
	/// Loads the values of one named curve through the property setters. The order inside each case
	/// matters. Field and FieldType come first because SetField may set P, and P (or M and K1..K3)
	/// must be final before A, B, X and Y, whose parsing is given the byte length of P. SetCurve
	/// and SetCurveOID call it after recording the curve.
	/// </summary>
	internal void SetupCurveParameters(int Curve)
	{
		// This runs before the switch. Curves without a Seed line therefore end with an empty
		// seed, and an unknown curve still loses its previous seed before the exception is raised.
		SBUtils.__Global.SetLength(ref FSeed, 0);
		switch(Curve)
		{
		// Custom curve: returns to an unknown field type and an empty P. P is emptied directly
		// rather than through SetP, so M and K1..K3 keep their values, and A, B, N, X, Y and H are
		// left as they were.
		case CurveCustom:
			{
				Field = FieldCustom;
				FieldType = FieldTypeUnknown;
				SBUtils.__Global.SetLength(ref FP,0);
			}
			break;
		// Custom prime-field curves. FieldCustom makes SetField change nothing, so FieldType and P
		// are assigned explicitly here, in that order.
		case CurveSecp112r1:
			{
				Field = FieldCustom;
				FieldType = FieldTypePrime;
				// P is assigned before A, B, X and Y because their calls pass FP.Length, which
				// would be 0 or stale if P came later.
				P = __Global.HexStrToFieldElement("DB7C2ABF62E35E668076BEAD208B", false, 0);
				// The third argument is the current byte length of P. P, N and the seed pass 0
				// instead, so they do not depend on P's length.
				A = __Global.HexStrToFieldElement("DB7C2ABF62E35E668076BEAD2088", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("659EF8BA043916EEDE8911702B22", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("DB7C2ABF62E35E7628DFAC6561C5", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("09487239995A5EE76B55F9C2F098", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("A89CE5AF8724C0A23E0E0FF77500", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("00F50B028E4D696E676875615175290472783FB1", false, 0);
			}
			break;
		case CurveSecp112r2:
			{
				Field = FieldCustom;
				FieldType = FieldTypePrime;
				P = __Global.HexStrToFieldElement("DB7C2ABF62E35E668076BEAD208B", false, 0);
				A = __Global.HexStrToFieldElement("6127C24C05F38A0AAAF65C0EF02C", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("51DEF1815DB5ED74FCC34C85D709", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("36DF0AAFD8B8D7597CA10520D04B", false, 0);
				// This case shares P with the case above but differs in every other value,
				// including H.
				H = 4;
				X = __Global.HexStrToFieldElement("4BA30AB5E892B4E1649DD0928643", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("ADCD46F5882E3747DEF36E956E97", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("002757A1114D696E6768756151755316C05E0BD4", false, 0);
			}
			break;
		case CurveSecp128r1:
			{
				Field = FieldCustom;
				FieldType = FieldTypePrime;
				P = __Global.HexStrToFieldElement("FFFFFFFDFFFFFFFFFFFFFFFFFFFFFFFF", false, 0);
				A = __Global.HexStrToFieldElement("FFFFFFFDFFFFFFFFFFFFFFFFFFFFFFFC", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("E87579C11079F43DD824993C2CEE5ED3", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("FFFFFFFE0000000075A30D1B9038A115", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("161FF7528B899B2D0C28607CA52C5B86", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("CF5AC8395BAFEB13C02DA292DDED7A83", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("000E0D4D696E6768756151750CC03A4473D03679", false, 0);
			}
			break;
		case CurveSecp128r2:
			{
				Field = FieldCustom;
				FieldType = FieldTypePrime;
				P = __Global.HexStrToFieldElement("FFFFFFFDFFFFFFFFFFFFFFFFFFFFFFFF", false, 0);
				A = __Global.HexStrToFieldElement("D6031998D1B3BBFEBF59CC9BBFF9AEE1", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("5EEEFCA380D02919DC2C6558BB6D8A5D", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("3FFFFFFF7FFFFFFFBE0024720613B5A3", false, 0);
				H = 4;
				X = __Global.HexStrToFieldElement("7B6AA5D85E572983E6FB32A7CDEBC140", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("27B6916A894D3AEE7106FE805FC34B44", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("004D696E67687561517512D8F03431FCE63B88F4", false, 0);
			}
			break;
		// No Seed line here. The seed stays empty from the clearing at the top of the method, and
		// the same holds for every other case that omits it.
		case CurveSecp160k1:
			{
				Field = FieldCustom;
				FieldType = FieldTypePrime;
				P = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFAC73", false, 0);
				A = __Global.HexStrToFieldElement("00", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("07", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("0100000000000000000001B8FA16DFAB9ACA16B6B3", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("3B4C382CE37AA192A4019E763036F4F5DD4D7EBB", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("938CF935318FDCED6BC28286531733C3F03C4FEE", false, FP == null ? 0 : FP.Length);
			}
			break;
		case CurveSecp160r1:
			{
				Field = FieldCustom;
				FieldType = FieldTypePrime;
				P = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF7FFFFFFF", false, 0);
				A = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF7FFFFFFC", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("1C97BEFC54BD7A8B65ACF89F81D4D4ADC565FA45", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("0100000000000000000001F4C8F927AED3CA752257", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("4A96B5688EF573284664698968C38BB913CBFC82", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("23A628553168947D59DCC912042351377AC5FB32", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("1053CDE42C14D696E67687561517533BF3F83345", false, 0);
			}
			break;
		case CurveSecp160r2:
			{
				Field = FieldCustom;
				FieldType = FieldTypePrime;
				P = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFAC73", false, 0);
				A = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFAC70", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("B4E134D3FB59EB8BAB57274904664D5AF50388BA", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("0100000000000000000000351EE786A818F3A1A16B", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("52DCB034293A117E1F4FF11B30F7199D3144CE6D", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("FEAFFEF2E331F296E071FA0DF9982CFEA7D43F2E", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("B99B99B099B323E02709A4D696E6768756151751", false, 0);
			}
			break;
		case CurveSecp192k1:
			{
				Field = FieldCustom;
				FieldType = FieldTypePrime;
				P = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFEE37", false, 0);
				A = __Global.HexStrToFieldElement("00", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("03", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFE26F2FC170F69466A74DEFD8D", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("DB4FF10EC057E9AE26B07D0280B7F4341DA5D1B1EAE06C7D", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("9B2F2F6D9C5628A7844163D015BE86344082AA88D95E2F9D", false, FP == null ? 0 : FP.Length);
			}
			break;
		// Named prime field: setting Field runs SetField, which assigns FieldType and P. This case
		// therefore sets neither and goes straight to A.
		case CurveSecp192r1:
			{
				Field = FieldP192;
				// FP.Length here reflects the P that SetField just assigned for FieldP192.
				A = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFFFFFFFFFC", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("64210519E59C80E70FA7E9AB72243049FEB8DEECC146B9B1", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFF99DEF836146BC9B1B4D22831", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("188DA80EB03090F67CBF20EB43A18800F4FF0AFD82FF1012", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("07192B95FFC8DA78631011ED6B24CDD573F977A11E794811", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("3045AE6FC8422F64ED579528D38120EAE12196D5", false, 0);
			}
			break;
		case CurveSecp224k1:
			{
				Field = FieldCustom;
				FieldType = FieldTypePrime;
				P = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFE56D", false, 0);
				A = __Global.HexStrToFieldElement("00", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("05", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("010000000000000000000000000001DCE8D2EC6184CAF0A971769FB1F7", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("A1455B334DF099DF30FC28A169A467E9E47075A90F7E650EB6B7A45C", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("7E089FED7FBA344282CAFBD6F7E319F7C0B0BD59E2CA4BDB556D61A5", false, FP == null ? 0 : FP.Length);
			}
			break;
		case CurveSecp224r1:
			{
				Field = FieldP224;
				A = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFE", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("B4050A850C04B3ABF54132565044B0B7D7BFD8BA270B39432355FFB4", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFF16A2E0B8F03E13DD29455C5C2A3D", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("B70E0CBD6BB4BF7F321390B94A03C1D356C21122343280D6115C1D21", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("BD376388B5F723FB4C22DFE6CD4375A05A07476444D5819985007E34", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("BD71344799D5C7FCDC45B59FA3B9AB8F6A948BC5", false, 0);
			}
			break;
		case CurveSecp256k1:
			{
				Field = FieldCustom;
				FieldType = FieldTypePrime;
				P = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFC2F", false, 0);
				A = __Global.HexStrToFieldElement("00", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("07", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEBAAEDCE6AF48A03BBFD25E8CD0364141", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("79BE667EF9DCBBAC55A06295CE870B07029BFCDB2DCE28D959F2815B16F81798", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("483ADA7726A3C4655DA4FBFC0E1108A8FD17B448A68554199C47D08FFB10D4B8", false, FP == null ? 0 : FP.Length);
			}
			break;
		case CurveSecp256r1:
			{
				Field = FieldP256;
				A = __Global.HexStrToFieldElement("FFFFFFFF00000001000000000000000000000000FFFFFFFFFFFFFFFFFFFFFFFC", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("5AC635D8AA3A93E7B3EBBD55769886BC651D06B0CC53B0F63BCE3C3E27D2604B", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("FFFFFFFF00000000FFFFFFFFFFFFFFFFBCE6FAADA7179E84F3B9CAC2FC632551", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("6B17D1F2E12C4247F8BCE6E563A440F277037D812DEB33A0F4A13945D898C296", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("4FE342E2FE1A7F9B8EE7EB4A7C0F9E162BCE33576B315ECECBB6406837BF51F5", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("C49D360886E704936A6678E1139D26B7819F7E90", false, 0);
			}
			break;
		case CurveSecp384r1:
			{
				Field = FieldP384;
				A = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFF0000000000000000FFFFFFFC", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("B3312FA7E23EE7E4988E056BE3F82D19181D9C6EFE8141120314088F5013875AC656398D8A2ED19D2A85C8EDD3EC2AEF", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFC7634D81F4372DDF581A0DB248B0A77AECEC196ACCC52973", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("AA87CA22BE8B05378EB1C71EF320AD746E1D3B628BA79B9859F741E082542A385502F25DBF55296C3A545E3872760AB7", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("3617DE4A96262C6F5D9E98BF9292DC29F8F41DBD289A147CE9DA3113B5F0B8C00A60B1CE1D7E819D7A431D7C90EA0E5F", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("A335926AA319A27A1D00896A6773A4827ACDAC73", false, 0);
			}
			break;
		case CurveSecp521r1:
			{
				Field = FieldP521;
				A = __Global.HexStrToFieldElement("1FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFC", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("051953EB9618E1C9A1F929A21A0B68540EEA2DA725B99B315F3B8B489918EF109E156193951EC7E937B1652C0BD3BB1BF073573DF883D2C34F1EF451FD46B503F00", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("1FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFA51868783BF2F966B7FCC0148F709A5D03BB5C9B8899C47AEBB6FB71E91386409", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("0C6858E06B70404E9CD9E3ECB662395B4429C648139053FB521F828AF606B4D3DBAA14B5E77EFE75928FE1DC127A2FFA8DE3348B3C1856A429BF97E7E31C2E5BD66", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("11839296A789A3BC0045C8A5FB42C7D1BD998F54449579B446817AFBD17273E662C97EE72995EF42640C550B9013FAD0761353C7086A272C24088BE94769FD16650", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("D09E8800291CB85396CC6717393284AAA0DA64BA", false, 0);
			}
			break;
		// Custom binary-field curves. FieldType is set first so that the M and K setters below
		// rebuild P; under any other field type they would only store the numbers and P would stay
		// as it was.
		case CurveSect113r1:
			{
				FieldType = FieldTypeBinary;
				Field = FieldCustom;
				// Each of the four assignments calls UpdateP. Trace for this case: M = 113
				// rebuilds P from 113 and whatever K1..K3 held before. K1 = 9 rebuilds it again,
				// then K2 = 0 and K3 = 0 do the same, so P is final only after K3.
				M = 113;
				K1 = 9;
				K2 = 0;
				K3 = 0;
				// FP now comes from UpdateP, so its length is what A, B, X and Y are parsed
				// against.
				A = __Global.HexStrToFieldElement("003088250CA6E7C7FE649CE85820F7", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("00E8BEE4D3E2260744188BE0E9C723", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("0100000000000000D9CCEC8A39E56F", false, 0);
				H = 2;
				X = __Global.HexStrToFieldElement("009D73616F35F4AB1407D73562C10F", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("00A52830277958EE84D1315ED31886", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("10E723AB14D696E6768756151756FEBF8FCB49A9", false, 0);
			}
			break;
		case CurveSect113r2:
			{
				FieldType = FieldTypeBinary;
				Field = FieldCustom;
				M = 113;
				K1 = 9;
				K2 = 0;
				K3 = 0;
				A = __Global.HexStrToFieldElement("00689918DBEC7E5A0DD6DFC0AA55C7", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("0095E9A9EC9B297BD4BF36E059184F", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("010000000000000108789B2496AF93", false, 0);
				H = 2;
				X = __Global.HexStrToFieldElement("01A57A6A7B26CA5EF52FCDB8164797", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("00B3ADC94ED1FE674C06E695BABA1D", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("10C0FB15760860DEF1EEF4D696E676875615175D", false, 0);
			}
			break;
		case CurveSect131r1:
			{
				FieldType = FieldTypeBinary;
				Field = FieldCustom;
				// A case with three nonzero K values. The order of the four assignments does not
				// change the final P, since the last UpdateP sees all of them.
				M = 131;
				K1 = 2;
				K2 = 3;
				K3 = 8;
				A = __Global.HexStrToFieldElement("07A11B09A76B562144418FF3FF8C2570B8", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("0217C05610884B63B9C6C7291678F9D341", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("0400000000000000023123953A9464B54D", false, 0);
				H = 2;
				X = __Global.HexStrToFieldElement("0081BAF91FDF9833C40F9C181343638399", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("078C6E7EA38C001F73C8134B1B4EF9E150", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("4D696E676875615175985BD3ADBADA21B43A97E2", false, 0);
			}
			break;
		case CurveSect131r2:
			{
				FieldType = FieldTypeBinary;
				Field = FieldCustom;
				M = 131;
				K1 = 2;
				K2 = 3;
				K3 = 8;
				A = __Global.HexStrToFieldElement("03E5A88919D7CAFCBF415F07C2176573B2", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("04B8266A46C55657AC734CE38F018F2192", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("0400000000000000016954A233049BA98F", false, 0);
				H = 2;
				X = __Global.HexStrToFieldElement("0356DCD8F2F95031AD652D23951BB366A8", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("0648F06D867940A5366D9E265DE9EB240F", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("985BD3ADBAD4D696E676875615175A21B43A97E3", false, 0);
			}
			break;
		// Named binary field: SetField sets FieldType to binary before assigning P, so SetP
		// derives M and K1..K3 from that P. This case therefore sets none of them.
		case CurveSect163k1:
			{
				Field = FieldB163;
				A = __Global.HexStrToFieldElement("01", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("01", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("04000000000000000000020108A2E0CC0D99F8A5EF", false, 0);
				H = 2;
				X = __Global.HexStrToFieldElement("02FE13C0537BBC11ACAA07D793DE4E6D5E5C94EEE8", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("0289070FB05D38FF58321F2E800536D538CCDAA3D9", false, FP == null ? 0 : FP.Length);
			}
			break;
		case CurveSect163r1:
			{
				Field = FieldB163;
				A = __Global.HexStrToFieldElement("07B6882CAAEFA84F9554FF8428BD88E246D2782AE2", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("0713612DCDDCB40AAB946BDA29CA91F73AF958AFD9", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("03FFFFFFFFFFFFFFFFFFFF48AAB689C29CA710279B", false, 0);
				H = 2;
				X = __Global.HexStrToFieldElement("0369979697AB43897789566789567F787A7876A654", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("00435EDB42EFAFB2989D51FEFCE3C80988F41FF883", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("24B7B137C8A14D696E6768756151756FD0DA2E5C", false, 0);
			}
			break;
		case CurveSect163r2:
			{
				Field = FieldB163;
				A = __Global.HexStrToFieldElement("01", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("020A601907B8C953CA1481EB10512F78744A3205FD", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("040000000000000000000292FE77E70C12A4234C33", false, 0);
				H = 2;
				X = __Global.HexStrToFieldElement("03F0EBA16286A2D57EA0991168D4994637E8343E36", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("D51FBC6C71A0094FA2CDD545B11C5C0C797324F1", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("85E25BFE5C86226CDB12016F7553F9D0E693A268", false, 0);
			}
			break;
		case CurveSect193r1:
			{
				FieldType = FieldTypeBinary;
				Field = FieldCustom;
				M = 193;
				K1 = 15;
				K2 = 0;
				K3 = 0;
				A = __Global.HexStrToFieldElement("0017858FEB7A98975169E171F77B4087DE098AC8A911DF7B01", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("00FDFB49BFE6C3A89FACADAA7A1E5BBC7CC1C2E5D831478814", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("01000000000000000000000000C7F34A778F443ACC920EBA49", false, 0);
				H = 2;
				X = __Global.HexStrToFieldElement("01F481BC5F0FF84A74AD6CDF6FDEF4BF6179625372D8C0C5E1", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("0025E399F2903712CCF3EA9E3A1AD17FB0B3201B6AF7CE1B05", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("103FAEC74D696E676875615175777FC5B191EF30", false, 0);
			}
			break;
		case CurveSect193r2:
			{
				FieldType = FieldTypeBinary;
				Field = FieldCustom;
				M = 193;
				K1 = 15;
				K2 = 0;
				K3 = 0;
				A = __Global.HexStrToFieldElement("0163F35A5137C2CE3EA6ED8667190B0BC43ECD69977702709B", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("00C9BB9E8927D4D64C377E2AB2856A5B16E3EFB7F61D4316AE", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("010000000000000000000000015AAB561B005413CCD4EE99D5", false, 0);
				H = 2;
				X = __Global.HexStrToFieldElement("00D9B67D192E0367C803F39E1A7E82CA14A651350AAE617E8F", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("01CE94335607C304AC29E7DEFBD9CA01F596F927224CDECF6C", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("10B7B4D696E676875615175137C8A16FD0DA2211", false, 0);
			}
			break;
		case CurveSect233k1:
			{
				Field = FieldB233;
				A = __Global.HexStrToFieldElement("00", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("01", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("8000000000000000000000000000069D5BB915BCD46EFB1AD5F173ABDF", false, 0);
				H = 4;
				X = __Global.HexStrToFieldElement("017232BA853A7E731AF129F22FF4149563A419C26BF50A4C9D6EEFAD6126", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("01DB537DECE819B7F70F555A67C427A8CD9BF18AEB9B56E0C11056FAE6A3", false, FP == null ? 0 : FP.Length);
			}
			break;
		case CurveSect233r1:
			{
				Field = FieldB233;
				A = __Global.HexStrToFieldElement("01", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("66647EDE6C332C7F8C0923BB58213B333B20E9CE4281FE115F7D8F90AD", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("01000000000000000000000000000013E974E72F8A6922031D2603CFE0D7", false, 0);
				H = 2;
				X = __Global.HexStrToFieldElement("FAC9DFCBAC8313BB2139F1BB755FEF65BC391F8B36F8F8EB7371FD558B", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("01006A08A41903350678E58528BEBF8A0BEFF867A7CA36716F7E01F81052", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("74D59FF07F6B413D0EA14B344B20A2DB049B50C3", false, 0);
			}
			break;
		// Only K1 is nonzero here. K2 and K3 are still assigned 0, so values left from an earlier
		// curve are overwritten.
		case CurveSect239k1:
			{
				FieldType = FieldTypeBinary;
				Field = FieldCustom;
				M = 239;
				K1 = 158;
				K2 = 0;
				K3 = 0;
				A = __Global.HexStrToFieldElement("00", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("01", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("2000000000000000000000000000005A79FEC67CB6E91F1C1DA800E478A5", false, 0);
				H = 4;
				X = __Global.HexStrToFieldElement("29A0B6A887A983E9730988A68727A8B2D126C44CC2CC7B2A6555193035DC", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("76310804F12E549BDB011C103089E73510ACB275FC312A5DC6B76553F0CA", false, FP == null ? 0 : FP.Length);
			}
			break;
		case CurveSect283k1:
			{
				Field = FieldB283;
				A = __Global.HexStrToFieldElement("00", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("01", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("01FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFE9AE2ED07577265DFF7F94451E061E163C61", false, 0);
				H = 4;
				X = __Global.HexStrToFieldElement("0503213F78CA44883F1A3B8162F188E553CD265F23C1567A16876913B0C2AC2458492836", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("01CCDA380F1C9E318D90F95D07E5426FE87E45C0E8184698E45962364E34116177DD2259", false, FP == null ? 0 : FP.Length);
			}
			break;
		case CurveSect283r1:
			{
				Field = FieldB283;
				A = __Global.HexStrToFieldElement("01", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("027B680AC8B8596DA5A4AF8A19A0303FCA97FD7645309FA2A581485AF6263E313B79A2F5", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("03FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEF90399660FC938A90165B042A7CEFADB307", false, 0);
				H = 2;
				X = __Global.HexStrToFieldElement("05F939258DB7DD90E1934F8C70B0DFEC2EED25B8557EAC9C80E2E198F8CDBECD86B12053", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("03676854FE24141CB98FE6D4B20D02B4516FF702350EDDB0826779C813F0DF45BE8112F4", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("77E2B07370EB0F832A6DD5B62DFC88CD06BB84BE", false, 0);
			}
			break;
		case CurveSect409k1:
			{
				Field = FieldB409;
				A = __Global.HexStrToFieldElement("00", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("01", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("007FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFE5F83B2D4EA20400EC4557D5ED3E3E7CA5B4B5C83B8E01E5FCF", false, 0);
				H = 4;
				X = __Global.HexStrToFieldElement("0060F05F658F49C1AD3AB1890F7184210EFD0987E307C84C27ACCFB8F9F67CC2C460189EB5AAAA62EE222EB1B35540CFE9023746", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("01E369050B7C4E42ACBA1DACBF04299C3460782F918EA427E6325165E9EA10E3DA5F6C42E9C55215AA9CA27A5863EC48D8E0286B", false, FP == null ? 0 : FP.Length);
			}
			break;
		case CurveSect409r1:
			{
				Field = FieldB409;
				A = __Global.HexStrToFieldElement("01", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("0021A5C2C8EE9FEB5C4B9A753B7B476B7FD6422EF1F3DD674761FA99D6AC27C8A9A197B272822F6CD57A55AA4F50AE317B13545F", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("010000000000000000000000000000000000000000000000000001E2AAD6A612F33307BE5FA47C3C9E052F838164CD37D9A21173", false, 0);
				H = 2;
				X = __Global.HexStrToFieldElement("015D4860D088DDB3496B0C6064756260441CDE4AF1771D4DB01FFE5B34E59703DC255A868A1180515603AEAB60794E54BB7996A7", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("0061B1CFAB6BE5F32BBFA78324ED106A7636B9C5A7BD198D0158AA4F5488D08F38514F1FDF4B4F40D2181B3681C364BA0273C706", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("4099B5A457F9D69F79213D094C4BCD4D4262210B", false, 0);
			}
			break;
		case CurveSect571k1:
			{
				Field = FieldB571;
				A = __Global.HexStrToFieldElement("00", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("01", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("020000000000000000000000000000000000000000000000000000000000000000000000131850E1F19A63E4B391A8DB917F4138B630D84BE5D639381E91DEB45CFE778F637C1001", false, 0);
				H = 4;
				X = __Global.HexStrToFieldElement("026EB7A859923FBC82189631F8103FE4AC9CA2970012D5D46024804801841CA44370958493B205E647DA304DB4CEB08CBBD1BA39494776FB988B47174DCA88C7E2945283A01C8972", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("0349DC807F4FBF374F4AEADE3BCA95314DD58CEC9F307A54FFC61EFC006D8A2C9D4979C0AC44AEA74FBEBBB9F772AEDCB620B01A7BA7AF1B320430C8591984F601CD4C143EF1C7A3", false, FP == null ? 0 : FP.Length);
			}
			break;
		case CurveSect571r1:
			{
				Field = FieldB571;
				A = __Global.HexStrToFieldElement("01", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("02F40E7E2221F295DE297117B7F3D62F5C6A97FFCB8CEFF1CD6BA8CE4A9A18AD84FFABBD8EFA59332BE7AD6756A66E294AFD185A78FF12AA520E4DE739BACA0C7FFEFF7F2955727A", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("03FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFE661CE18FF55987308059B186823851EC7DD9CA1161DE93D5174D66E8382E9BB2FE84E47", false, 0);
				H = 2;
				X = __Global.HexStrToFieldElement("0303001D34B856296C16C0D40D3CD7750A93D1D2955FA80AA5F40FC8DB7B2ABDBDE53950F4C0D293CDD711A35B67FB1499AE60038614F1394ABFA3B4C850D927E1E7769C8EEC2D19", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("037BF27342DA639B6DCCFFFEB73D69D78C6C27A6009CBBCA1980F8533921E8A684423E43BAB08A576291AF8F461BB2A8B3531D2F0485C19B16E2F1516E23DD3C1A4827AF1B8AC15B", false, FP == null ? 0 : FP.Length);
				Seed = __Global.HexStrToFieldElement("2AA058F73A0E33AB486B0F610410C53A7F132310", false, 0);
			}
			break;
		// The GOST cases assign FieldType before Field. With FieldCustom, SetField leaves
		// FieldType alone, so the prime type set here survives. P is then assigned explicitly
		// before the values that use its length, and no seed is set.
		case CurveGostTest:
			{
				FieldType = FieldTypePrime;
				Field = FieldCustom;
				P = __Global.HexStrToFieldElement("8000000000000000000000000000000000000000000000000000000000000431", false, 0);
				A = __Global.HexStrToFieldElement("07", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("5FBFF498AA938CE739B8E022FBAFEF40563F6E6A3472FC2A514C0CE9DAE23B7E", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("8000000000000000000000000000000150FE8A1892976154C59CFC193ACCF5B3", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("0000000000000000000000000000000000000000000000000000000000000002", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("08E2A8A0E65147D4BD6316030E16D19C85C97F0A9CA267122B96ABBCEA7E8FC8", false, FP == null ? 0 : FP.Length);
			}
			break;
		case CurveGostA:
			{
				FieldType = FieldTypePrime;
				Field = FieldCustom;
				P = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFD97", false, 0);
				A = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFD94", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("A6", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF6C611070995AD10045841B09B761B893", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("0000000000000000000000000000000000000000000000000000000000000001", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("8D91E471E0989CDA27DF505A453F2B7635294F2DDF23E3B122ACC99C9E9F1E14", false, FP == null ? 0 : FP.Length);
			}
			break;
		case CurveGostB:
			{
				FieldType = FieldTypePrime;
				Field = FieldCustom;
				P = __Global.HexStrToFieldElement("8000000000000000000000000000000000000000000000000000000000000C99", false, 0);
				A = __Global.HexStrToFieldElement("8000000000000000000000000000000000000000000000000000000000000C96", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("3E1AF419A269A5F866A7D3C25C3DF80AE979259373FF2B182F49D4CE7E1BBC8B", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("800000000000000000000000000000015F700CFFF1A624E5E497161BCC8A198F", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("0000000000000000000000000000000000000000000000000000000000000001", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("3FA8124359F96680B83D1C3EB2C070E5C545C9858D03ECFB744BF8D717717EFC", false, FP == null ? 0 : FP.Length);
			}
			break;
		case CurveGostC:
			{
				FieldType = FieldTypePrime;
				Field = FieldCustom;
				P = __Global.HexStrToFieldElement("9B9F605F5A858107AB1EC85E6B41C8AACF846E86789051D37998F7B9022D759B", false, 0);
				A = __Global.HexStrToFieldElement("9B9F605F5A858107AB1EC85E6B41C8AACF846E86789051D37998F7B9022D7598", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("805A", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("9B9F605F5A858107AB1EC85E6B41C8AA582CA3511EDDFB74F02F3A6598980BB9", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("0000000000000000000000000000000000000000000000000000000000000000", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("41ECE55743711A8C3CBF3783CD08C0EE4D4DC440D4641A8F366E550DFDB3BB67", false, FP == null ? 0 : FP.Length);
			}
			break;
		// Assigns the same values as the CurveGostA case.
		case CurveGostXchA:
			{
				FieldType = FieldTypePrime;
				Field = FieldCustom;
				P = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFD97", false, 0);
				A = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFD94", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("A6", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF6C611070995AD10045841B09B761B893", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("0000000000000000000000000000000000000000000000000000000000000001", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("8D91E471E0989CDA27DF505A453F2B7635294F2DDF23E3B122ACC99C9E9F1E14", false, FP == null ? 0 : FP.Length);
			}
			break;
		// Assigns the same values as the CurveGostC case.
		case CurveGostXchB:
			{
				FieldType = FieldTypePrime;
				Field = FieldCustom;
				P = __Global.HexStrToFieldElement("9B9F605F5A858107AB1EC85E6B41C8AACF846E86789051D37998F7B9022D759B", false, 0);
				A = __Global.HexStrToFieldElement("9B9F605F5A858107AB1EC85E6B41C8AACF846E86789051D37998F7B9022D7598", false, FP == null ? 0 : FP.Length);
				B = __Global.HexStrToFieldElement("805A", false, FP == null ? 0 : FP.Length);
				N = __Global.HexStrToFieldElement("9B9F605F5A858107AB1EC85E6B41C8AA582CA3511EDDFB74F02F3A6598980BB9", false, 0);
				H = 1;
				X = __Global.HexStrToFieldElement("0000000000000000000000000000000000000000000000000000000000000000", false, FP == null ? 0 : FP.Length);
				Y = __Global.HexStrToFieldElement("41ECE55743711A8C3CBF3783CD08C0EE4D4DC440D4641A8F366E550DFDB3BB67", false, FP == null ? 0 : FP.Length);
			}
			break;
		// Any identifier without a case ends here, including ones inside the range Check accepts.
		// By then the seed is already empty, and SetCurve has already stored the identifier and
		// its OID.
		default:
			throw new SBECMath.EElECError("Unknown curve");
		}
	}

	/// <summary>
	/// Setter for P. It stores a copy, then keeps M and K1..K3 in step. An empty value zeroes all
	/// four, and a non-empty one under a binary field type has them derived from it. Under a prime
	/// or unknown field type, the integer is built and released without changing M or K1..K3, which
	/// keep their previous values.
	/// </summary>
	internal void SetP(byte[] Value)
	{
		FP = SBUtils.__Global.CloneArray(Value);
		// Null and empty both count as length 0 here, matching the length tests used throughout
		// the class.
		if ((FP == null ? 0 : FP.Length) == 0)
		{
			FM = 0;
			FK1 = 0;
			FK2 = 0;
			FK3 = 0;
		}
		else
		{
			SBMath.TLInt Int;
			SBMath.__Global.LCreate(out Int);
			// Converts the whole byte array into the multi-precision integer that GetBinaryFieldK
			// reads.
			SBUtils.__Global.PointerToLInt(ref Int, FP, 0, FP == null ? 0 : FP.Length);
			if (FFieldType == FieldTypeBinary)
			{
				// Fills FM and FK1..FK3 directly, bypassing SetM and the K setters. No UpdateP
				// runs, so P is not rebuilt from the values it just produced.
				SBECMath.__Global.GetBinaryFieldK(Int, ref FM, ref FK1, ref FK2, ref FK3);
			}
			SBMath.__Global.LDestroy(ref Int);
		}
	}

	/// <summary>
	/// Rebuilds FP from FM and FK1..FK3; the M and K setters call it only under a binary field
	/// type. It writes FP directly rather than through SetP, so the new value is not converted back
	/// into M and K values.
	/// </summary>
	internal void UpdateP()
	{
		SBMath.TLInt Int;
		SBMath.__Global.LCreate(out Int);
		try
		{
			SBECMath.__Global.SetBinaryFieldK(ref Int, FM, FK1, FK2, FK3);
			// Reserves four bytes per unit of Int.Length, the same size ResultSize starts at. For
			// example, an Int.Length of 5 gives a 20-byte buffer.
			SBUtils.__Global.SetLength(ref FP, Int.Length * 4);
			int ResultSize = Int.Length * 4;
			// The call receives the buffer size in ResultSize and leaves there the number of bytes
			// it produced.
			SBUtils.__Global.LIntToPointerTrunc(Int, ref FP, ref ResultSize);
			// Trims FP to that count. P's length, which A, B, X and Y are parsed against, is then
			// the produced size rather than the reserved one.
			SBUtils.__Global.SetLength(ref FP, ResultSize);
		}
		finally
		{
			// Done in finally so the integer is released even if one of the conversions throws.
			SBMath.__Global.LDestroy(ref Int);
		}
	}

	/// <summary>
	/// Any value is accepted, including 0 or a negative number. P is rebuilt only under a binary
	/// field type; otherwise M is just stored.
	/// </summary>
	internal void SetM(int Value)
	{
		FM = Value;
		if (FFieldType == FieldTypeBinary)
		{
			UpdateP();
		}
	}

	/// <summary>
	/// Negative values are ignored without error, leaving K1 and P unchanged. Zero is accepted, and
	/// P is rebuilt only under a binary field type.
	/// </summary>
	internal void SetK1(int Value)
	{
		if (Value >= 0)
		{
			FK1 = Value;
			if (FFieldType == FieldTypeBinary)
			{
				UpdateP();
			}
		}
	}

	/// <summary>
	/// Same rule as SetK1: negatives are dropped silently and zero is stored. The single-term
	/// curves rely on that zero to clear K2 and K3.
	/// </summary>
	internal void SetK2(int Value)
	{
		if (Value >= 0)
		{
			FK2 = Value;
			if (FFieldType == FieldTypeBinary)
			{
				UpdateP();
			}
		}
	}

	/// <summary>
	/// Same rule as SetK1 and SetK2. In the binary cases of SetupCurveParameters this is the last
	/// of the four assignments, the one after which P is final.
	/// </summary>
	internal void SetK3(int Value)
	{
		if (Value >= 0)
		{
			FK3 = Value;
			if (FFieldType == FieldTypeBinary)
			{
				UpdateP();
			}
		}
	}

	/// <summary>
	/// Selects a field. For each named field it sets FieldType and then P, and for FieldCustom it
	/// changes neither. FField is assigned only after the switch, so an unknown value throws
	/// without changing Field.
	/// </summary>
	internal void SetField(int Value)
	{
		switch(Value)
		{
		case FieldP192:
			{
				FieldType = FieldTypePrime;
				P = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFFFFFFFFFF", false, 0);
			}
			break;
		case FieldP224:
			{
				FieldType = FieldTypePrime;
				P = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF000000000000000000000001", false, 0);
			}
			break;
		case FieldP256:
			{
				FieldType = FieldTypePrime;
				P = __Global.HexStrToFieldElement("FFFFFFFF00000001000000000000000000000000FFFFFFFFFFFFFFFFFFFFFFFF", false, 0);
			}
			break;
		case FieldP384:
			{
				FieldType = FieldTypePrime;
				P = __Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFF0000000000000000FFFFFFFF", false, 0);
			}
			break;
		case FieldP521:
			{
				FieldType = FieldTypePrime;
				P = __Global.HexStrToFieldElement("1FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF", false, 0);
			}
			break;
		case FieldB163:
			{
				// FieldType is set before P so that SetP treats P as binary and derives M and
				// K1..K3 from it. In the reverse order, that derivation would depend on whatever
				// field type was set before.
				FieldType = FieldTypeBinary;
				P = __Global.HexStrToFieldElement("0800000000000000000000000000000000000000C9", false, 0);
			}
			break;
		case FieldB233:
			{
				FieldType = FieldTypeBinary;
				P = __Global.HexStrToFieldElement("020000000000000000000000000000000000000004000000000000000001", false, 0);
			}
			break;
		case FieldB283:
			{
				FieldType = FieldTypeBinary;
				P = __Global.HexStrToFieldElement("0800000000000000000000000000000000000000000000000000000000000000000010A1", false, 0);
			}
			break;
		case FieldB409:
			{
				FieldType = FieldTypeBinary;
				P = __Global.HexStrToFieldElement("02000000000000000000000000000000000000000000000000000000000000000000000000000000008000000000000000000001", false, 0);
			}
			break;
		case FieldB571:
			{
				FieldType = FieldTypeBinary;
				P = __Global.HexStrToFieldElement("080000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000425", false, 0);
			}
			break;
		// Keeps the current FieldType and P. This is why the custom cases in SetupCurveParameters
		// assign them themselves.
		case FieldCustom:
			{
				// do  nothing;
			}
			break;
		default:
			// Raised for any other value, before FField is touched.
			throw new SBECMath.EElECError("Unknown curve");
		}
		FField = Value;
	}

	/// <summary>
	/// Records the identifier and its OID, then loads the parameters. Both are stored first, so a
	/// throw from SetupCurveParameters leaves them holding the new identifier.
	/// </summary>
	internal void SetCurve(int Value)
	{
		FCurve = Value;
		FCurveOID = __Global.GetOIDByCurve(Value);
		SetupCurveParameters(FCurve);
	}

	/// <summary>
	/// The reverse route: maps the OID to an identifier, keeps a copy of the given OID, then loads
	/// the parameters for that identifier.
	/// </summary>
	internal void SetCurveOID(byte[] Value)
	{
		FCurve = __Global.GetCurveByOID(Value);
		FCurveOID = SBUtils.__Global.CloneBuffer(Value);
		SetupCurveParameters(FCurve);
	}

	/// <summary>
	/// Stores the caller's array itself, not a copy, unlike SetP.
	/// </summary>
	internal void SetSeed(byte[] Value)
	{
		FSeed = Value;
	}

	/// <summary>
	/// Under a binary field type the bit size is taken from M, not from P; for any other type it is
	/// counted from P's bytes.
	/// </summary>
	internal int GetFieldBits()
	{
		int Result;
		if (FFieldType == FieldTypeBinary)
		{
			// For example, after CurveSect113r1 this returns 113.
			Result = M;
		}
		else
		{
			// A null or empty P is passed with a length of 0.
			Result = SBUtils.__Global.BufferBitCount(FP, 0, FP == null ? 0 : FP.Length);
		}
		return Result;
	}

	/// <summary>
	/// Returns 0 when N is null or empty, and otherwise the bit count of N's bytes.
	/// </summary>
	internal int GetSubgroupBits()
	{
		int Result;
		if ((N == null ? 0 : N.Length) > 0)
		{
			Result = SBUtils.__Global.BufferBitCount(N, 0, N == null ? 0 : N.Length);
		}
		else
		{
			Result = 0;
		}
		return Result;
	}

	/// <summary>
	/// Starts from the state Reset defines, with custom curve and field and an unknown field type,
	/// so Check returns false until values are loaded.
	/// </summary>
	public TElECDomainParameters()
	{
		Reset();
	}

	/// <summary>
	/// Writes every backing field directly, bypassing the setters, so nothing is derived or looked
	/// up. All arrays become empty and all integers 0.
	/// </summary>
	public void Reset()
	{
		FField = FieldCustom;
		FFieldType = FieldTypeUnknown;
		FCurve = CurveCustom;
		FCurveOID = SBUtils.__Global.EmptyBuffer;
		SBUtils.__Global.SetLength(ref FA,0);
		SBUtils.__Global.SetLength(ref FB,0);
		SBUtils.__Global.SetLength(ref FN,0);
		SBUtils.__Global.SetLength(ref FP,0);
		SBUtils.__Global.SetLength(ref FX,0);
		SBUtils.__Global.SetLength(ref FY,0);
		SBUtils.__Global.SetLength(ref FSeed,0);
		FM = 0;
		FK1 = 0;
		FK2 = 0;
		FK3 = 0;
		FH = 0;
	}

	/// <summary>
	/// Returns true only when FCurve, FFieldType and FField are in their accepted ranges and A, B,
	/// P, N, X and Y are all non-empty. It tests presence, not whether the values fit together, and
	/// it does not examine H or the seed.
	/// </summary>
	public bool Check()
	{
		bool Result = false;
		// A range test against the first and last curve codes; any integer between them passes.
		if ((FCurve < CurveCustom) || (FCurve > CurveGostXchB))
		{
			return Result;
		}
		// Rejects FieldTypeUnknown, so the state after Reset or after loading CurveCustom fails
		// here.
		if ((FFieldType != FieldTypePrime) && (FFieldType != FieldTypeBinary))
		{
			return Result;
		}
		// As with FCurve, only the two ends of the field codes are compared.
		if ((FField < FieldCustom) || (FField > FieldB571))
		{
			return Result;
		}
		// Each array check treats null and empty alike.
		if ((FA == null ? 0 : FA.Length) == 0)
		{
			return Result;
		}
		if ((FB == null ? 0 : FB.Length) == 0)
		{
			return Result;
		}
		if ((FP == null ? 0 : FP.Length) == 0)
		{
			return Result;
		}
		if ((FN == null ? 0 : FN.Length) == 0)
		{
			return Result;
		}
		if ((FX == null ? 0 : FX.Length) == 0)
		{
			return Result;
		}
		if ((FY == null ? 0 : FY.Length) == 0)
		{
			return Result;
		}
		return true;
	}

	/// <summary>
	/// Assigning reloads every parameter through SetCurve, and reading returns the stored
	/// identifier.
	/// </summary>
	public int Curve
	{
		get
		{
			return FCurve;
		}
		set
		{
			SetCurve(value);
		}
	}

	/// <summary>
	/// Assigning resolves the OID to a curve and reloads the parameters.
	/// </summary>
	public byte[] CurveOID
	{
		get
		{
			return FCurveOID;
		}
		set
		{
			SetCurveOID(value);
		}
	}

	/// <summary>
	/// Reading returns the internal array itself. Changing its bytes does not go through SetP, so M
	/// and K1..K3 are not updated.
	/// </summary>
	public byte[] P
	{
		get
		{
			return FP;
		}
		set
		{
			SetP(value);
		}
	}

	/// <summary>
	/// Stored as given, with no copy or length check; B, N, X and Y follow the same pattern.
	/// </summary>
	public byte[] A
	{
		get
		{
			return FA;
		}
		set
		{
			FA = value;
		}
	}

	public byte[] B
	{
		get
		{
			return FB;
		}
		set
		{
			FB = value;
		}
	}

	public byte[] N
	{
		get
		{
			return FN;
		}
		set
		{
			FN = value;
		}
	}

	/// <summary>
	/// Plain integer that no other member of the class reads.
	/// </summary>
	public int H
	{
		get
		{
			return FH;
		}
		set
		{
			FH = value;
		}
	}


	public byte[] X
	{
		get
		{
			return FX;
		}
		set
		{
			FX = value;
		}
	}

	public byte[] Y
	{
		get
		{
			return FY;
		}
		set
		{
			FY = value;
		}
	}

	/// <summary>
	/// Goes through SetSeed, which keeps the caller's array.
	/// </summary>
	public byte[] Seed
	{
		get
		{
			return FSeed;
		}
		set
		{
			SetSeed(value);
		}
	}

	/// <summary>
	/// Plain assignment with no recomputation. Changing the field type neither rebuilds P nor
	/// rederives M and K1..K3; it only changes what later assignments to them do.
	/// </summary>
	public int FieldType
	{
		get
		{
			return FFieldType;
		}
		set
		{
			FFieldType = value;
		}
	}

	/// <summary>
	/// Goes through SetField, which may replace P and FieldType.
	/// </summary>
	public int Field
	{
		get
		{
			return FField;
		}
		set
		{
			SetField(value);
		}
	}

	/// <summary>
	/// Computed on each read by GetFieldBits.
	/// </summary>
	public int FieldBits
	{
		get
		{
			return GetFieldBits();
		}
	}

	/// <summary>
	/// Computed on each read by GetSubgroupBits, and 0 while N is empty.
	/// </summary>
	public int SubgroupBits
	{
		get
		{
			return GetSubgroupBits();
		}
	}

	/// <summary>
	/// Under a binary field type, each assignment rebuilds P.
	/// </summary>
	public int M
	{
		get
		{
			return FM;
		}
		set
		{
			SetM(value);
		}
	}

	/// <summary>
	/// Negative assignments are ignored, and K2 and K3 behave the same way.
	/// </summary>
	public int K1
	{
		get
		{
			return FK1;
		}
		set
		{
			SetK1(value);
		}
	}

	public int K2
	{
		get
		{
			return FK2;
		}
		set
		{
			SetK2(value);
		}
	}

	public int K3
	{
		get
		{
			return FK3;
		}
		set
		{
			SetK3(value);
		}
	}
}
}

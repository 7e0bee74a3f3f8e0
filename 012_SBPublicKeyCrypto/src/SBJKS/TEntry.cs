/*
 * Groups an alias, a creation date, encoded key bytes and a certificate array with a count.
 */
namespace SBJKS
{

using System;
using SBX509;

internal struct TEntry
{
	internal string Alias;
	internal DateTime CreationDate;
	internal byte[] EncodedKey;
	internal TElX509Certificate[] Certificate_Chain;
	internal int Cert_Count;
}
}

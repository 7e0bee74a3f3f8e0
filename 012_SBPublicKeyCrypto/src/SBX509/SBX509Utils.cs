/*
 * Keeps an ordered list of certificates in which each next entry must be the issuer of the one
 * before, and checks that list as a whole. Add accepts a certificate only when the last entry's
 * issuer name equals the new one's subject name. DoAdd stores a new object filled by Clone and
 * tied back to the chain. Validate walks from the first entry to the last, checking dates, each
 * signature against the next entry, and a self-signature on the final entry. Dispose frees the
 * stored entries.
 */
using System;
using System.Collections;

using SBX509;
using SBConstants;
using SBRDN;
using SBASN1;
using SBASN1Tree;
using SBPEM;
using SBPublicKeyCryptography;
using SBSHA;
using SBUtils;
using SBStrUtils;
using SBHashFunction;
using SBLDAPClient;
using SBWinSock;
using SBWinsockSockets;
using SBChunkMan;
using SBActiveSocket;
using SBCRLCommon;
using SBCustomCertStorage;

namespace SBX509
{
	public struct TName
	{
		public string Country;
		public string StateOrProvince;
		public string Locality;
		public string Organization;
		public string OrganizationUnit;
		public string CommonName;
		public string EMailAddress;
	}

	[System.ComponentModel.ToolboxItem(true)]
	public class TElX509CertificateChain : SBUtils.TSBControlBase
	{
		protected bool FDisposed;
		/// <summary>
		/// Stored certificates, with the first one added at index 0; disposed together with the
		/// chain.
		/// </summary>
		protected ArrayList FCertificates;

		protected int GetCount()
		{
			return FCertificates.Count;
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public TElX509Certificate GetCertificate(int Index)
		{
			return FCertificates[Index] as TElX509Certificate;
		}

		/// <summary>
		/// Stores a new certificate filled by Clone from the argument, not the argument itself, and
		/// points its FChain at this chain.
		/// </summary>
		protected internal void DoAdd(TElX509Certificate Certificate)
		{
			TElX509Certificate NewCert;

			NewCert = new TElX509Certificate(null);
			Certificate.Clone(NewCert, true);
			NewCert.FChain = this;
			FCertificates.Add(NewCert);
		}
		
		/// <summary>
		/// True only when at least one certificate is present and the last one is self-signed; an
		/// empty chain is not complete.
		/// </summary>
		protected internal bool GetComplete()
		{
			return (Count > 0) && this[Count - 1].SelfSigned;
		}

		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						// Entries are disposed from the end back to the start, and each is removed
						// right after disposal.
						while (FCertificates.Count > 0)
						{
							(FCertificates[FCertificates.Count - 1] as TElX509Certificate).Dispose();
							FCertificates.RemoveAt(FCertificates.Count - 1);
						}
						object tempRefparam = FCertificates;
						SBUtils.__Global.FreeAndNil(ref tempRefparam);
						FCertificates = tempRefparam as ArrayList;
						FDisposed = true;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElX509CertificateChain(SBUtils.TSBComponentBase Owner) : base()
		{
			FCertificates = new ArrayList();
		}

		public TElX509CertificateChain() : this(null)
		{
		}

		/// <summary>
		/// Returns false for null, or when the current last certificate's IssuerRDN does not match
		/// this certificate's SubjectRDN. The first certificate is always accepted, so entries run
		/// from the subject toward its issuers.
		/// </summary>
		public bool Add(TElX509Certificate Certificate)
		{
			bool result = false;
			TElX509Certificate LastCert;

			if (Certificate == null)
				return result;

			if (FCertificates.Count > 0)
			{
				LastCert = FCertificates[FCertificates.Count - 1] as TElX509Certificate;
				result = SBRDN.__Global.CompareRDN(LastCert.IssuerRDN, Certificate.SubjectRDN);

				if (!result)
					return result;
			}

			DoAdd(Certificate);

			return true;
		}

		public TSBCertificateValidity Validate(ref int Reason, DateTime ValidityMoment)
		{
			return Validate(ref Reason, false, ValidityMoment);
		}

		/// <summary>
		/// Reason is a bit set. It starts at 32; 4 is added when ValidFrom is after the moment, 8
		/// when ValidTo is before it, and 16 when a signature check fails. 32 is cleared once a
		/// link or a self-signature is reached. For example, an empty chain, or a single
		/// non-self-signed certificate with good dates, returns cvOk with Reason 32.
		/// </summary>
		public TSBCertificateValidity Validate(ref int Reason, bool CheckCACertDates, DateTime ValidityMoment)
		{
			int I;
			double Moment;
			TElX509Certificate Cert, IssuerCert;
			TSBCertificateValidity result = TSBCertificateValidity.cvOk;
			Reason = 32;

			Moment = ValidityMoment.ToOADate();
			// ToOADate gives 0 for a default DateTime, so passing that value selects the current
			// UTC time.
			if (Moment == 0)
				Moment = DateTime.Now.ToUniversalTime().ToOADate();

			int stop = FCertificates.Count - 1;
			for (I = 0; I <= stop; I++)
			{
				Cert = FCertificates[I] as TElX509Certificate;

				// Only the first certificate's dates are checked, unless CheckCACertDates is set.
				if (CheckCACertDates || (I == 0))
				{
					if (Cert.ValidFrom.ToOADate() > Moment)
					{
						Reason = Reason | 4;
						result = TSBCertificateValidity.cvInvalid;
					}

					if (Cert.ValidTo.ToOADate() < Moment)
					{
						Reason = Reason | 8;
						result = TSBCertificateValidity.cvInvalid;
					}
				}

				// A date failure stops the walk at once, with 32 cleared.
				if (result == TSBCertificateValidity.cvInvalid)
				{
					Reason = Reason & 0xFFDF;
					return result;
				}

				// Every entry but the last must verify against the next entry as its CA; the first
				// failure sets 16 and returns cvInvalid.
				if (I < FCertificates.Count - 1)
				{
					IssuerCert = FCertificates[I + 1] as TElX509Certificate;
					if (Cert.ValidateWithCA(IssuerCert))
					{
						Reason = Reason & 0xFFEF;
						Reason = Reason & 0xFFDF;
						result = TSBCertificateValidity.cvOk;
					}
					else
					{
						Reason = Reason | 16;
						Reason = Reason & 0xFFDF;
						result = TSBCertificateValidity.cvInvalid;
						return result;
					}
				}
				else
				{
					// A self-signed last entry yields cvSelfSigned, or cvInvalid with 16 if its
					// own signature fails. If the last entry is not self-signed, the result of the
					// earlier steps stands.
					if (Cert.SelfSigned)
					{
						if (result != TSBCertificateValidity.cvInvalid)
							result = TSBCertificateValidity.cvSelfSigned;

						Reason = Reason & 0xFFDF;

						if (!Cert.Validate())
						{
							result = TSBCertificateValidity.cvInvalid;
							Reason = Reason | 16;
						}
					}
				}
			}
			
			return result;
		}

		[System.Runtime.CompilerServices.IndexerName("Certificates")]
		public TElX509Certificate this[int Index]
		{
			get
			{
				return GetCertificate(Index);
			}
		}

		public bool Complete
		{
			get
			{
				return GetComplete();
			}
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}
	}
}

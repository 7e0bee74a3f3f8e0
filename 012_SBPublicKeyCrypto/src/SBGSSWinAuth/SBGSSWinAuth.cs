/*
 * Implements a GSSAPI mechanism on Windows SSPI that recognises only the NTLM and Kerberos
 * packages. Initialize enumerates the installed packages once and records which of the two exist
 * and their maximum token sizes. It also records the OIDs to advertise, filtered by the
 * AuthProtocols bit mask. AcquireCred builds a TElGSSWinContext holding an outbound credential
 * handle. InitSecContext is then called with each peer token, targeting a TElGSSWinName from
 * ImportName, until it no longer reports continue-needed. GetMIC and VerifyMIC sign and check
 * messages with that context, ReleaseContext and ReleaseName free handles and drop references, and
 * each SSPI result code is kept as the minor status.
 */
using System;
using System.Runtime.InteropServices;

namespace SBGSSWinAuth
{
    using SBUtils;
    using SBStrUtils;
    using SBSSPI;
    using SBGSSAPI;

    /// <summary>
    /// apKerberos and apNTLM are bit flags combined in AuthProtocols; the value 3 selects both.
    /// </summary>
    public class __Global
    {
        /// <summary>
        /// Specifies the Kerberos authentication mechanism.
        /// </summary>
        public const short apKerberos = 1;

        /// <summary>
        /// Specifies the NTLM authentication mechanism.
        /// </summary>
        public const short apNTLM = 2;

        /// <summary>
        /// Dotted OID strings held as TBufferTypeConst and cast to byte[] wherever they are added
        /// to FMechOIDs or compared against a context's OID.
        /// </summary>
        public static readonly TBufferTypeConst GSS_MECH_NTLM =
            (TBufferTypeConst)"1.3.6.1.4.1.311.2.2.10";
        public static readonly TBufferTypeConst GSS_MECH_KRB5 =
            (TBufferTypeConst)"1.2.840.113554.1.2.2";
    }

    public class Unit : __Global
    {
    }

    /// <summary>
    /// Per-context SSPI state: the credential handle from AcquireCred, the security context built
    /// by InitSecContext, and the expiry that both calls write.
    /// </summary>
    public class TElGSSWinContext : TElGSSCustomContext
    {
        public SecurityHandle CredHandle;
        public SecurityHandle Context;

        public long Expiry;

        public TElGSSWinContext()
            : base()
        {
            // 0xffffffff in both words is what IsValidHandle treats as unset, so ReleaseContext
            // skips handles that were never obtained.
            Context = new SecurityHandle(0xffffffff);
            CredHandle = new SecurityHandle(0xffffffff);
        }
    }
}

namespace SBSSPI
{
    /// <summary>
    /// Two 32-bit words passed by reference to SSPI calls as a credential or context handle.
    /// </summary>
    public struct SecurityHandle
    {
        private UInt32 dwLower;
        private UInt32 dwUpper;

        public SecurityHandle(UInt32 Value)
        {
            dwLower = Value;
            dwUpper = Value;
        }


        public bool IsValidHandle()
        {
            // A handle counts as valid only when neither word is 0xffffffff, so one word holding
            // that value already marks it as unset.
            return ((this.dwLower != 0xffffffff) && (this.dwUpper != 0xffffffff));
        }
    }
}

namespace SBGSSWinAuth
{
    using SBUtils;
    using SBStrUtils;
    using SBSSPI;
    using SBGSSAPI;

    public class TElGSSWinName : TElGSSCustomName
    {
        /// <summary>
        /// Target name passed to InitializeSecurityContext; ImportName fills it with "host/"
        /// followed by the imported name.
        /// </summary>
        public string ServiceName;


        public TElGSSWinName()
            : base()
        {
        }
    }

    public class TElGSSWinAuthMechanism : TElGSSBaseMechanism
    {
        /// <summary>
        /// Maximum token size reported by each package. Each stays 0 until enumeration finds that
        /// package, and sizes the output buffer in InitSecContext.
        /// </summary>
        private UInt32 FKerberosMaxToken;
        private UInt32 FNTLMMaxToken;

        /// <summary>
        /// FAuthProtocols holds the protocols the caller wants and FAvailableProtocols those the
        /// enumeration found; the advertised OIDs are their intersection.
        /// </summary>
        private short FAuthProtocols;
        private short FAvailableProtocols;
        /// <summary>
        /// Set only after a successful enumeration, so a failed Initialize is tried again on the
        /// next call.
        /// </summary>
        private bool FInitialized;

        /// <summary>
        /// Rebuilds the OID list from the installed packages. A failed enumeration leaves the list
        /// empty, with failure as major status and the SSPI code as minor status; full success ends
        /// with major 0.
        /// </summary>
        private void IndicateMechs()
        {
            IntPtr FuncTable = IntPtr.Zero;
            IntPtr PackageList;
            SecurityPackageInfo PackageInfo;
            UInt32 Count = 0;
            int Counter;
            int Res;
            FMechOIDs.Clear();
            FMechHashes.Clear();
            FAvailableProtocols = 0;
            Res = SecurityFunctions.EnumerateSecurityPackages(ref Count, ref FuncTable);
            FMinorStatus = (uint)(Res);
            if (!SBSSPI.__Global.SEC_SUCCESS(Res))
            {
                FMajorStatus = unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_FAILURE));
                return;
            }

            // Keep the array start for FreeContextBuffer, because FuncTable is advanced past each
            // record as it is read.
            PackageList = FuncTable;
            // Counter only repeats Count times; each pass reads the record at FuncTable and steps
            // by the managed size of SecurityPackageInfo.
            for (Counter = 1; Counter <= Count; Counter++)
            {
                PackageInfo = (SecurityPackageInfo)Marshal.PtrToStructure(FuncTable,
                    typeof(SecurityPackageInfo));
                FuncTable += Marshal.SizeOf(typeof(SecurityPackageInfo));
                // Each package found is recorded as available even when unselected, but its OID is
                // advertised only if AuthProtocols includes its flag.
                if (PackageInfo.Name == "NTLM")
                {
                    FAvailableProtocols |= __Global.apNTLM;
                    FNTLMMaxToken = PackageInfo.cbMaxToken;
                    if ((__Global.apNTLM & FAuthProtocols) > 0)
                        FMechOIDs.Add((byte[])__Global.GSS_MECH_NTLM);
                }
                else
                    if (PackageInfo.Name == "Kerberos")
                {
                    FAvailableProtocols |= __Global.apKerberos;
                    FKerberosMaxToken = PackageInfo.cbMaxToken;
                    if ((__Global.apKerberos & FAuthProtocols) > 0)
                        FMechOIDs.Add((byte[])__Global.GSS_MECH_KRB5);
                }
            }

            // The array must be freed through SSPI; a failure here sets failure status even though
            // the OIDs were already collected, so Initialize won't mark itself done.
            Res = SecurityFunctions.FreeContextBuffer(PackageList);
            if (!SBSSPI.__Global.SEC_SUCCESS(Res))
            {
                SetStatus(unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_FAILURE)), Res);
                return;
            }

            FMajorStatus = 0;
        }

        /// <summary>
        /// Rebuilds the advertised OIDs as the intersection of AuthProtocols and the available
        /// protocols, NTLM first. Before enumeration nothing is available, so the list stays empty
        /// until enumeration reapplies the mask. Setting the current value does nothing.
        /// </summary>
        private void SetAuthProtocols(short Value)
        {
            if (FAuthProtocols == Value)
                return;

            FAuthProtocols = Value;
            FMechOIDs.Clear();
            FMechHashes.Clear();
            if ((((__Global.apNTLM) & FAuthProtocols) > 0) && (((__Global.apNTLM) & FAvailableProtocols) > 0))
                FMechOIDs.Add((byte[])__Global.GSS_MECH_NTLM);

            if ((((__Global.apKerberos) & FAuthProtocols) > 0) && (((__Global.apKerberos) & FAvailableProtocols) > 0))
                FMechOIDs.Add((byte[])__Global.GSS_MECH_KRB5);
        }

        /// <summary>
        /// Takes the minor code as the signed SSPI result and keeps its bits unchanged, so
        /// 0x80090301 is stored as that unsigned value.
        /// </summary>
        private UInt32 SetStatus(UInt32 Major, int Minor)
        {
            FMajorStatus = Major;
            FMinorStatus = unchecked((UInt32)(Minor));
            return FMajorStatus;
        }


        public TElGSSWinAuthMechanism()
            : base()
        {
            // Kerberos 1 | NTLM 2: both protocols are selected by default.
            FAuthProtocols = 3;
            FInitialized = false;
        }


        /// <summary>
        /// Enumerates packages only until one call succeeds; after that it returns at once.
        /// </summary>
        public override bool Initialize()
        {
            bool Result = true;
            if (FInitialized)
                return Result;

            IndicateMechs();
            if (SBSSPI.__Global.SEC_SUCCESS((int)(FMajorStatus)))
                FInitialized = true;

            return Result;
        }

        /// <summary>
        /// Accepts a known OID, or a value that GetMechOIDByHash resolves to one. It acquires
        /// outbound credentials for the matching package and returns them in a new context assigned
        /// to Ctx.
        /// </summary>
        public override uint AcquireCred(byte[] MechOID, ref TElGSSCustomContext Ctx)
        {
            TElGSSWinContext WinCtx;
            string WinMech;
            int Res;
            SecurityHandle CredHandle;
            byte[] OID;
            Int64 Expiry = 0;
            OID = MechOID;
            if (SBUtils.__Global.CompareContent(OID, __Global.GSS_MECH_KRB5))
            {
                WinMech = "Kerberos";
            }
            else if (SBUtils.__Global.CompareContent(OID, __Global.GSS_MECH_NTLM))
            {
                WinMech = "NTLM";
            }
            else
            {
                OID = GetMechOIDByHash(MechOID);
                if (SBUtils.__Global.CompareContent(OID, __Global.GSS_MECH_KRB5))
                {
                    WinMech = "Kerberos";
                }
                else if (SBUtils.__Global.CompareContent(OID, __Global.GSS_MECH_NTLM))
                {
                    WinMech = "NTLM";
                }
                else
                    return SetStatus(unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_BAD_MECH)),
                        unchecked((int)0x80090305));
            }

            CredHandle = new SecurityHandle(0xffffffff);
            // No principal or authentication data is passed, so SSPI chooses the credentials
            // itself; they are acquired for initiating contexts only.
            Res =
                SecurityFunctions.AcquireCredentialsHandle(null, WinMech,
                    (int)(SecurityCredentialsUse.SECPKG_CRED_OUTBOUND), IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
                    ref CredHandle, ref Expiry);
            if (!SBSSPI.__Global.SEC_SUCCESS(Res))
                return SetStatus(unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_FAILURE)), Res);

            WinCtx = new TElGSSWinContext();
            // The resolved OID, not the caller's value, is cloned, so later dispatch by MechOID
            // compares against the real mechanism OID.
            WinCtx.MechOID = SBUtils.__Global.CloneBuffer(OID);
            // Integrity and mutual authentication are requested by default; InitSecContext turns
            // these flags into SSPI request flags.
            WinCtx.RequestFlags = (uint)(SBGSSAPI.__Global.SB_GSS_C_INTEG_FLAG | SBGSSAPI.__Global.SB_GSS_C_MUTUAL_FLAG);
            WinCtx.ResponseFlags = 0;
            WinCtx.CredHandle = CredHandle;
            WinCtx.Expiry = Expiry;
            Ctx = WinCtx;
            return SetStatus(0, Res);
        }

        public override uint AcceptSecContext(TElGSSCustomContext Ctx, TElGSSCustomName SourceName,
            byte[] InputToken, ref byte[] OutputToken)
        {
            // Returns failure for every call without using its arguments.
            return SetStatus(unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_FAILURE)),
                unchecked((int)0x80090302));
        }

        /// <summary>
        /// Runs one step of the initiator handshake. The first call passes no input token; later
        /// calls pass the peer's token and continue the existing context. The produced token goes
        /// to OutputToken, and the major status tells whether another round is needed.
        /// </summary>
        public override uint InitSecContext(TElGSSCustomContext Ctx, TElGSSCustomName TargetName, bool DelegateCred,
            byte[] InputToken, ref byte[] OutputToken)
        {
            TElGSSWinContext WinCtx;
            TElGSSWinName WinName;
            SecurityBufferDescriptor InDescriptor;
            SecurityBufferDescriptor OutDescriptor;
            UInt32 ServReqFlags;
            UInt32 ServRetFlags;
            uint MaxTokenSize;
            int Res;
            // Cleared first so that every early failure returns an empty token.
            SBUtils.__Global.SetLength(ref OutputToken, 0);
            if (!(Ctx is TElGSSWinContext) || !(TargetName is TElGSSWinName))
                return SetStatus(unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_NO_CONTEXT)),
                    unchecked((int)0x80090301));

            WinCtx = Ctx as TElGSSWinContext;
            WinName = TargetName as TElGSSWinName;
            ServRetFlags = 0;
            // Confidentiality is always requested. Example: the RequestFlags set by AcquireCred
            // with DelegateCred false give CONFIDENTIALITY | INTEGRITY | MUTUAL_AUTH.
            ServReqFlags = (uint)SecurityContextAttributes.ISC_REQ_CONFIDENTIALITY;
            if (((uint)(WinCtx.RequestFlags & SBGSSAPI.__Global.SB_GSS_C_INTEG_FLAG)) > 0)
                ServReqFlags = ServReqFlags | (uint)SecurityContextAttributes.ISC_REQ_INTEGRITY;

            if (((uint)(WinCtx.RequestFlags & SBGSSAPI.__Global.SB_GSS_C_MUTUAL_FLAG)) > 0)
                ServReqFlags = ServReqFlags | (uint)SecurityContextAttributes.ISC_REQ_MUTUAL_AUTH;

            if (DelegateCred)
                ServReqFlags = ServReqFlags | (uint)SecurityContextAttributes.ISC_REQ_DELEGATE;

            // The output buffer is sized from the package's reported maximum; an OID matching
            // neither package gets a zero-length buffer.
            if (SBUtils.__Global.CompareContent(WinCtx.MechOID, __Global.GSS_MECH_KRB5))
                MaxTokenSize = FKerberosMaxToken;
            else
                if (SBUtils.__Global.CompareContent(WinCtx.MechOID, __Global.GSS_MECH_NTLM))
                MaxTokenSize = FNTLMMaxToken;
            else
                MaxTokenSize = 0;
            OutDescriptor = new SecurityBufferDescriptor((int)(MaxTokenSize));
            // With an input token, the existing context handle is passed as both input and output,
            // continuing the handshake; without one, no context or input is passed and a new
            // handshake starts.
            if ((InputToken != null?InputToken.Length:0) > 0)
            {
                InDescriptor = new SecurityBufferDescriptor(InputToken);
                Res =
                    SecurityFunctions.InitializeSecurityContext(ref WinCtx.CredHandle, ref WinCtx.Context, WinName.ServiceName,
                        ServReqFlags, 0, (uint)(SecurityDataRepresenation.SECURITY_NATIVE_DREP), ref InDescriptor, 0,
                        ref WinCtx.Context, ref OutDescriptor, ref ServRetFlags, ref WinCtx.Expiry);
                InDescriptor.Dispose();
            }
            else

                Res =
                    SecurityFunctions.InitializeSecurityContext(ref WinCtx.CredHandle, IntPtr.Zero, WinName.ServiceName, ServReqFlags, 0,
                    (uint)(SecurityDataRepresenation.SECURITY_NATIVE_DREP), IntPtr.Zero, 0, ref WinCtx.Context, ref OutDescriptor,
                    ref ServRetFlags, ref WinCtx.Expiry);
            // The token is read before the descriptor holding it is disposed, and this happens
            // even when the call failed.
            OutputToken = OutDescriptor.GetBuffer();
            OutDescriptor.Dispose();
            if (!SBSSPI.__Global.SEC_SUCCESS(Res))
                return SetStatus(unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_FAILURE)), Res);

            FMinorStatus = unchecked((uint)(Res));
            // Only a result of 0 completes the context; 0x90312 maps to continue-needed, and any
            // other success code is reported as failure.
            if (Res == 0)
                FMajorStatus = 0;
            else
                if (Res == 0x90312)
                FMajorStatus = unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_CONTINUE_NEEDED));
            else
                FMajorStatus = unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_FAILURE));
            // ResponseFlags is rebuilt from the flags SSPI returned, keeping only integrity and
            // mutual authentication.
            WinCtx.ResponseFlags = 0;
            if (((uint)SecurityContextAttributes.ISC_REQ_INTEGRITY & ServRetFlags) > 0)
                WinCtx.ResponseFlags = WinCtx.ResponseFlags | SBGSSAPI.__Global.SB_GSS_C_INTEG_FLAG;

            if (((uint)SecurityContextAttributes.ISC_REQ_MUTUAL_AUTH & ServRetFlags) > 0)
                WinCtx.ResponseFlags = WinCtx.ResponseFlags | SBGSSAPI.__Global.SB_GSS_C_MUTUAL_FLAG;

            return FMajorStatus;
        }

        /// <summary>
        /// Frees whichever handles were obtained, then sets Ctx to null for the caller; a context
        /// of another type fails and is left alone.
        /// </summary>
        public override uint ReleaseContext(ref TElGSSCustomContext Ctx)
        {
            TElGSSWinContext WinCtx;
            if (!(Ctx is TElGSSWinContext))
                return SetStatus(unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_FAILURE)),
                    unchecked((int)0x80090301));

            WinCtx = Ctx as TElGSSWinContext;
            if (WinCtx.CredHandle.IsValidHandle())
                SecurityFunctions.FreeCredentialsHandle(ref WinCtx.CredHandle);

            if (WinCtx.Context.IsValidHandle())
                SecurityFunctions.DeleteSecurityContext(ref WinCtx.Context);

            // FreeAndNil works on an object reference, so Ctx passes through a local and back; the
            // as-cast of null gives the caller null.
            object CtxObject = (object)Ctx;
            SBUtils.__Global.FreeAndNil(ref CtxObject);
            Ctx = CtxObject as TElGSSCustomContext;
            return SetStatus(0, 0);
        }

        /// <summary>
        /// Builds a Windows name whose ServiceName is "host/" plus InputName; "server1", for
        /// example, becomes "host/server1". Unsupported OIDs and null or empty names fail.
        /// </summary>
        public override uint ImportName(byte[] MechOID, string InputName, ref TElGSSCustomName OutputName)
        {
            byte[] TrueMech;
            if (!IsMechSupported(MechOID))
                return SetStatus(unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_BAD_MECH)),
                    unchecked((int)0x80090305));

            if ((InputName != null?InputName.Length:0) == 0)
                return SetStatus(unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_FAILURE)), 0);

            // The given OID may be a hash value; when the lookup yields nothing, the given OID
            // itself is kept.
            TrueMech = GetMechOIDByHash(MechOID);
            if ((TrueMech != null?TrueMech.Length:0) == 0)
                TrueMech = MechOID;

            OutputName = new TElGSSWinName();
            OutputName.MechOID = SBUtils.__Global.CloneBuffer(TrueMech);
            (OutputName as TElGSSWinName).ServiceName = "host/" + InputName;
            return SetStatus(0, 0);
        }

        public override uint ReleaseName(ref TElGSSCustomName Name)
        {
            if (Name == null)
                return SetStatus(unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_FAILURE)), 0);

            object NameObject = (object)Name;
            SBUtils.__Global.FreeAndNil(ref NameObject);
            Name = NameObject as TElGSSCustomName;
            return SetStatus(0, 0);
        }

        /// <summary>
        /// Signs MessageBuffer with the established context. The token buffer is sized to the
        /// context's maximum signature length, MakeSignature fills it, and the token is read back
        /// from the second buffer.
        /// </summary>
        public override uint GetMIC(TElGSSCustomContext Ctx, byte[] MessageBuffer, ref byte[] MessageToken)
        {
            TElGSSWinContext WinCtx;
            SecurityPackageContext_Sizes CtxSizes = new SecurityPackageContext_Sizes();
            SecurityBufferDescriptor Descriptor;
            SecurityBufferHelper[] Buffers;
            int Res;
            SBUtils.__Global.SetLength(ref MessageToken, 0);
            if (!(Ctx is TElGSSWinContext))
                return SetStatus(unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_NO_CONTEXT)),
                    unchecked((int)0x80090301));

            WinCtx = Ctx as TElGSSWinContext;
            // The query fills CtxSizes; an SSPI error and a zero maximum signature size are both
            // reported as failure.
            Res = SecurityFunctions.QueryContextAttributes(ref WinCtx.Context, 0, ref CtxSizes);
            if (!SBSSPI.__Global.SEC_SUCCESS(Res) || (CtxSizes.cbMaxSignature == 0))
                return SetStatus(unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_FAILURE)), Res);

            // Buffer 0 carries the data and buffer 1 the token; GetBuffer(1) below relies on this
            // order.
            Buffers = new SecurityBufferHelper[2];
            Buffers[0] = new SecurityBufferHelper(MessageBuffer, (int)(SecurityBufferTypes.SECBUFFER_DATA));
            SBUtils.__Global.SetLength(ref MessageToken, (int)(CtxSizes.cbMaxSignature));
            Buffers[1] = new SecurityBufferHelper(MessageToken, (int)(SecurityBufferTypes.SECBUFFER_TOKEN));
            Descriptor = new SecurityBufferDescriptor(Buffers);
            Res =
                SecurityFunctions.MakeSignature(ref WinCtx.Context, 0,
                ref Descriptor, 0);
            MessageToken = Descriptor.GetBuffer(1);
            Descriptor.Dispose();
            if (!SBSSPI.__Global.SEC_SUCCESS(Res))
                return SetStatus(unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_FAILURE)), Res);

            return SetStatus(0, Res);
        }

        /// <summary>
        /// Checks MessageToken against MessageBuffer in one SSPI call. The result code becomes the
        /// minor status either way, and only success gives major 0.
        /// </summary>
        public override uint VerifyMIC(TElGSSCustomContext Ctx, byte[] MessageBuffer, byte[] MessageToken)
        {
            TElGSSWinContext WinCtx;
            SecurityBufferDescriptor Descriptor;
            SecurityBufferHelper[] Buffers;
            int Res;
            uint Result;
            if (!(Ctx is TElGSSWinContext))
            {
                Result = SetStatus(unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_NO_CONTEXT)),
                    unchecked((int)0x80090301));
                return Result;
            }

            WinCtx = Ctx as TElGSSWinContext;
            Buffers = new SecurityBufferHelper[2];
            Buffers[0] = new SecurityBufferHelper(MessageBuffer, (int)(SecurityBufferTypes.SECBUFFER_DATA));
            Buffers[1] = new SecurityBufferHelper(MessageToken, (int)(SecurityBufferTypes.SECBUFFER_TOKEN));
            Descriptor = new SecurityBufferDescriptor(Buffers);
            Res = SecurityFunctions.VerifySignature(ref WinCtx.Context, ref Descriptor, 0, IntPtr.Zero);
            Descriptor.Dispose();
            if (SBSSPI.__Global.SEC_SUCCESS(Res))
                Result = SetStatus(0, Res);
            else
                Result = SetStatus(unchecked((UInt32)(SBGSSAPI.__Global.SB_GSS_S_FAILURE)), Res);

            return Result;
        }

        public override TElGSSBaseMechanism.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }

        /// <summary>
        /// Setting a new value rebuilds the advertised OID list at once from the protocols already
        /// found.
        /// </summary>
        public short AuthProtocols
        {
            get
            {
                return FAuthProtocols;
            }

            set
            {
                SetAuthProtocols(value);
            }

        }

        #region __MetaClass

        public class MetaClass : TElGSSBaseMechanism.MetaClass
        {
            protected internal MetaClass()
                : base()
            {
            }


            /// <summary>
            /// <para>Holds the singleton instance of the Metaclass.</para>
            /// </summary>
            public new static MetaClass Instance
            {
                get
                {
                    return instance;
                }

            }


            internal static readonly MetaClass instance = new MetaClass();


            /// <summary>
            /// <para>Returns type of the class represented by the MetaClass.</para>
            /// </summary>
            public override System.Type ActualType
            {
                get
                {
                    return typeof(TElGSSWinAuthMechanism);
                }

            }


            /// <summary>
            /// <para>Returns new instance of the class represented by the MetaClass.</para>
            /// </summary>
            public override System.Object @new()
            {
                return new TElGSSWinAuthMechanism();
            }
        }

        #endregion
    }
}

/*
 * Dispatches GSSAPI calls across a list of registered mechanisms while acting as a mechanism
 * itself. Each call resolves a mechanism from an OID, taken from the argument, the context or the
 * name, by asking the registered mechanisms in registration order. It then forwards the call and
 * copies that mechanism's major and minor status into its own, so callers read the outcome from
 * the collection. Count and the indexer present the OIDs of all registered mechanisms as one flat
 * sequence. When no mechanism matches, calls return major status 0x10000; a missing or mismatched
 * context or name gives 0x80000.
 */
namespace SBGSSAPI
{
    using System;
    using SBUtils;

    #region TElGSSMechanismCollection

    /// <summary>
    /// An abstract GSSAPI mechanism collection.
    /// </summary>
    public abstract class TElGSSMechanismCollection : TElGSSBaseMechanism
    {
        /// <summary>
        /// Registered mechanisms in registration order, which decides who wins when several support
        /// the same OID; entries are read back with as-casts to TElGSSBaseMechanism.
        /// </summary>
        protected System.Collections.ArrayList FRegisteredMechClasses;

        /// <summary>
        /// Sums Count over every registered entry, so a mechanism registered twice is counted
        /// twice; with none registered the result is 0.
        /// </summary>
        protected override int GetCount()
        {
            int i;
            int Result = 0;
            int LastIndex = FRegisteredMechClasses.Count - 1;
            for (i = 0; i <= LastIndex; i++)
                Result = Result + (FRegisteredMechClasses[i] as TElGSSBaseMechanism).Count;

            return Result;
        }

        /// <summary>
        /// Maps a flat index onto one mechanism by subtracting each mechanism's Count until the
        /// index falls inside one. Example: counts 2 and 3 with Index 3 gives 3 &gt;= 2, so Index
        /// becomes 1; then 1 &lt; 3 returns entry 1 of the second mechanism. An index past the
        /// total returns EmptyBuffer.
        /// </summary>
        protected override byte[] GetMechs(int Index)
        {
            int i;
            byte[] Result = SBUtils.__Global.EmptyBuffer;
            int LastIndex = FRegisteredMechClasses.Count - 1;
            for (i = 0; i <= LastIndex; i++)
            {
                if (Index >= (FRegisteredMechClasses[i] as TElGSSBaseMechanism).Count)
                    Index = Index - (FRegisteredMechClasses[i] as TElGSSBaseMechanism).Count;
                else
                {
                    Result = (FRegisteredMechClasses[i] as TElGSSBaseMechanism)[Index];
                    break;
                }
            }

            return Result;
        }

        /// <summary>
        /// Stores both status words and returns the major one, so failure paths set and return
        /// status in one statement.
        /// </summary>
        protected uint SetStatus(uint Major, uint Minor)
        {
            FMajorStatus = Major;
            FMinorStatus = Minor;
            return FMajorStatus;
        }


        public TElGSSMechanismCollection()
            : base()
        {
            FRegisteredMechClasses = new System.Collections.ArrayList();
        }


        /// <summary>
        /// The mechanism's Initialize sits left of ||, so every mechanism is initialized even after
        /// one has returned true. The result is true if any returned true, and false for an empty
        /// list.
        /// </summary>
        public override bool Initialize()
        {
            int i;
            bool Result = false;
            int LastIndex = FRegisteredMechClasses.Count - 1;
            for (i = 0; i <= LastIndex; i++)
                Result = (FRegisteredMechClasses[i] as TElGSSBaseMechanism).Initialize() || Result;

            return Result;
        }

        /// <summary>
        /// Returns the first mechanism in registration order whose IsMechSupported accepts the OID,
        /// or null if none does.
        /// </summary>
        public TElGSSBaseMechanism GetMechByOID(byte[] OID)
        {
            int i;
            TElGSSBaseMechanism Result = null;
            int LastIndex = FRegisteredMechClasses.Count - 1;
            for (i = 0; i <= LastIndex; i++)
            {
                if ((FRegisteredMechClasses[i] as TElGSSBaseMechanism).IsMechSupported(OID))
                {
                    Result = FRegisteredMechClasses[i] as TElGSSBaseMechanism;
                    break;
                }
            }

            return Result;
        }

        /// <summary>
        /// There is no duplicate check, so the same mechanism can be added more than once.
        /// </summary>
        public void RegisterMechanism(TElGSSBaseMechanism Mech)
        {
            FRegisteredMechClasses.Add((System.Object)(Mech));
        }

        public void UnregisterMechanism(TElGSSBaseMechanism Mech)
        {
            // ArrayList.Remove drops only the first matching entry and does nothing if the
            // mechanism isn't registered.
            FRegisteredMechClasses.Remove((Object)Mech);
        }

        /// <summary>
        /// The mechanism comes from the requested OID and creates the context in Ctx; with no
        /// match, Ctx is left unchanged and 0x10000 is returned.
        /// </summary>
        public override uint AcquireCred(byte[] MechOID, ref TElGSSCustomContext Ctx)
        {
            TElGSSBaseMechanism Mech = GetMechByOID(MechOID);
            uint Result;
            if (Mech == null)

            {
                Result = SetStatus(0x10000, 0);
                return Result;
            }

            Result = Mech.AcquireCred(MechOID, ref Ctx);
            // Mirror the mechanism's status so a caller reading the collection's status sees the
            // real outcome.
            SetStatus(Mech.FMajorStatus, Mech.FMinorStatus);
            return Result;
        }

        public override uint AcceptSecContext(TElGSSCustomContext Ctx, TElGSSCustomName SourceName,
            byte[] InputToken, ref byte[] OutputToken)
        {
            TElGSSBaseMechanism Mech;
            uint Result;
            // Context and source name must both exist and carry byte-equal mechanism OIDs;
            // otherwise 0x80000 is returned before any lookup.
            if (Ctx == null || SourceName == null || !SBUtils.__Global.CompareContent(Ctx.MechOID, SourceName.MechOID))

            {
                Result = SetStatus(0x80000, 0);
                return Result;
            }

            // Dispatch uses the context's OID, which the check above proved equal to the name's.
            Mech = GetMechByOID(Ctx.MechOID);
            if (Mech == null)

            {
                Result = SetStatus(0x10000, 0);
                return Result;
            }

            Result = Mech.AcceptSecContext(Ctx, SourceName, InputToken, ref OutputToken);
            SetStatus(Mech.FMajorStatus, Mech.FMinorStatus);
            return Result;
        }

        public override uint InitSecContext(TElGSSCustomContext Ctx, TElGSSCustomName TargetName, bool DelegateCred,
            byte[] InputToken, ref byte[] OutputToken)
        {
            TElGSSBaseMechanism Mech;
            uint Result;
            // Same guard as AcceptSecContext: the context and the target name must agree on the
            // mechanism OID.
            if (Ctx == null || TargetName == null || !SBUtils.__Global.CompareContent(Ctx.MechOID, TargetName.MechOID))

            {
                Result = SetStatus(0x80000, 0);
                return Result;
            }

            Mech = GetMechByOID(Ctx.MechOID);
            if (Mech == null)

            {
                Result = SetStatus(0x10000, 0);
                return Result;
            }

            Result = Mech.InitSecContext(Ctx, TargetName, DelegateCred, InputToken, ref OutputToken);
            SetStatus(Mech.FMajorStatus, Mech.FMinorStatus);
            return Result;
        }

        /// <summary>
        /// A null context fails with 0x80000; otherwise the mechanism owning Ctx.MechOID receives
        /// Ctx by reference to release it.
        /// </summary>
        public override uint ReleaseContext(ref TElGSSCustomContext Ctx)
        {
            TElGSSBaseMechanism Mech;
            uint Result;
            if (Ctx == null)

            {
                Result = SetStatus(0x80000, 0);
                return Result;
            }

            Mech = GetMechByOID(Ctx.MechOID);
            if (Mech == null)

            {
                Result = SetStatus(0x10000, 0);
                return Result;
            }

            Result = Mech.ReleaseContext(ref Ctx);
            SetStatus(Mech.FMajorStatus, Mech.FMinorStatus);
            return Result;
        }

        /// <summary>
        /// The mechanism comes straight from the given OID, so an unknown OID yields 0x10000 and
        /// leaves OutputName as it was.
        /// </summary>
        public override uint ImportName(byte[] MechOID, string InputName, ref TElGSSCustomName OutputName)
        {
            TElGSSBaseMechanism Mech = GetMechByOID(MechOID);
            uint Result;
            if (Mech == null)

            {
                Result = SetStatus(0x10000, 0);
                return Result;
            }

            Result = Mech.ImportName(MechOID, InputName, ref OutputName);
            SetStatus(Mech.FMajorStatus, Mech.FMinorStatus);
            return Result;
        }

        /// <summary>
        /// Routes by the name's own MechOID; a null name fails with 0x80000.
        /// </summary>
        public override uint ReleaseName(ref TElGSSCustomName Name)
        {
            TElGSSBaseMechanism Mech;
            uint Result;
            if (Name == null)

            {
                Result = SetStatus(0x80000, 0);
                return Result;
            }

            Mech = GetMechByOID(Name.MechOID);
            if (Mech == null)

            {
                Result = SetStatus(0x10000, 0);
                return Result;
            }

            Result = Mech.ReleaseName(ref Name);
            SetStatus(Mech.FMajorStatus, Mech.FMinorStatus);
            return Result;
        }

        /// <summary>
        /// Signing and verifying both route by the context's MechOID; a null context fails with
        /// 0x80000 before any mechanism is asked.
        /// </summary>
        public override uint GetMIC(TElGSSCustomContext Ctx, byte[] MessageBuffer, ref byte[] MessageToken)
        {
            TElGSSBaseMechanism Mech;
            uint Result;
            if (Ctx == null)

            {
                Result = SetStatus(0x80000, 0);
                return Result;
            }

            Mech = GetMechByOID(Ctx.MechOID);
            if (Mech == null)

            {
                Result = SetStatus(0x10000, 0);
                return Result;
            }

            Result = Mech.GetMIC(Ctx, MessageBuffer, ref MessageToken);
            SetStatus(Mech.FMajorStatus, Mech.FMinorStatus);
            return Result;
        }

        public override uint VerifyMIC(TElGSSCustomContext Ctx, byte[] MessageBuffer, byte[] MessageToken)
        {
            TElGSSBaseMechanism Mech;
            uint Result;
            if (Ctx == null)

            {
                Result = SetStatus(0x80000, 0);
                return Result;
            }

            Mech = GetMechByOID(Ctx.MechOID);
            if (Mech == null)

            {
                Result = SetStatus(0x10000, 0);
                return Result;
            }

            Result = Mech.VerifyMIC(Ctx, MessageBuffer, MessageToken);
            SetStatus(Mech.FMajorStatus, Mech.FMinorStatus);
            return Result;
        }

        /// <summary>
        /// True as soon as any registered mechanism accepts the OID; false for an empty list.
        /// </summary>
        public override bool IsMechSupported(byte[] OID)
        {
            int i;
            bool Result = false;
            int LastIndex = FRegisteredMechClasses.Count - 1;
            for (i = 0; i <= LastIndex; i++)
            {
                if ((FRegisteredMechClasses[i] as TElGSSBaseMechanism).IsMechSupported(OID))
                {
                    Result = true;
                    break;
                }
            }

            return Result;
        }

        /// <summary>
        /// Returns false for a null context or an unmatched OID without touching the status fields.
        /// </summary>
        public override bool IsIntegrityAvailable(TElGSSCustomContext Ctx)
        {
            TElGSSBaseMechanism Mech;
            bool Result = false;
            if (Ctx == null)
                return Result;

            Mech = GetMechByOID(Ctx.MechOID);
            if (Mech == null)
                return Result;

            return Mech.IsIntegrityAvailable(Ctx);
        }

        public override TElGSSBaseMechanism.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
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


            /// <summary>
            /// Built once by the static initializer; Instance hides the base property so callers
            /// get this subtype's metaclass.
            /// </summary>
            internal static readonly MetaClass instance = new MetaClass();


            /// <summary>
            /// <para>Returns type of the class represented by the MetaClass.</para>
            /// </summary>
            public override System.Type ActualType
            {
                get
                {
                    return typeof(TElGSSMechanismCollection);
                }

            }


            /// <summary>
            /// <para>Root MetaClass cannot be instantiated.</para>
            /// </summary>
            public override System.Object @new()
            {
                throw new System.Exception("Abstract Class");
            }
        }

        #endregion
    }

    #endregion
}

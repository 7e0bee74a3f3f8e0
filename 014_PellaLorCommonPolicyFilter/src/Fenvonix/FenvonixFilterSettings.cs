/*
 * Holds one scanner policy: a clean action for each mail direction (inbound, outbound, internal),
 * plus detection, scan and heuristic settings, each stored as one byte. Two booleans are derived
 * from the detection flags and must be recomputed whenever detection changes; the preset
 * constructor, the DetectionType setter and both deserializers do that. The settings are saved
 * through a versioned binary layout and a JSON form, and they can be cloned, validated and fed
 * into a result-cache key.
 */
using System;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Policy.Filter.Fenvonix
{
	[Serializable]
    public class FenvonixFilterSettings : PellaLor.Common.Data.Settings, IMailFilterSettings
	{
        #region Constructors: Public, Protected

        public FenvonixFilterSettings()
		{
		}

        /// <summary>
        /// Lets a subclass preset detection, with both booleans derived from the same value: for
        /// example Virus | Spyware (3) sets both to true, and Spyware (2) alone sets only
        /// _scanSpyware.
        /// </summary>
        internal FenvonixFilterSettings(DetectionTypeEnum detectionType)
            : this()
        {
            this._detectionType = detectionType;
            this._scanSpyware = (detectionType & DetectionTypeEnum.Spyware) == DetectionTypeEnum.Spyware;
            this._scanVirus = (detectionType & DetectionTypeEnum.Virus) == DetectionTypeEnum.Virus;
        }

        /// <summary>
        /// Copies all eight fields, including the derived flags, so a clone needs no recompute; a
        /// field added to the class must also be copied here, or clones fall back to its
        /// initializer.
        /// </summary>
        protected FenvonixFilterSettings(FenvonixFilterSettings clone)
        {
            this._cleanType_inbound = clone._cleanType_inbound;
            this._cleanType_internal = clone._cleanType_internal;
            this._cleanType_outbound = clone._cleanType_outbound;
            this._detectionType = clone._detectionType;
            this._scanType = clone._scanType;
            this._heuristicLevel = clone._heuristicLevel;
            this._scanSpyware = clone._scanSpyware;
            this._scanVirus = clone._scanVirus;
        }

        /// <summary>
        /// In C# the field initializers run before this base call, so any field that the stored
        /// data does not supply keeps its default.
        /// </summary>
        public FenvonixFilterSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        /// <summary>
        /// The layout SerializeObjectDataCallback writes; the reader also accepts versions 1 and 2.
        /// </summary>
        private const UInt32 VERSION = 3;

        #region Variables: Internal

        internal const Int32 DEFAULT_ANTIVIRUS_FILTER_ORDER = 0;
        internal const Int32 DEFAULT_SPYWARE_FILTER_ORDER = 0;
        /// <summary>
        /// These defaults seed the fields and are passed to each byte read and each JSON attribute:
        /// inbound keeps the original attached to the cleaned mail, while outbound and internal
        /// delete the mail.
        /// </summary>
        internal const CleanTypeEnum DEFAULT_CLEANTTYPE_INBOUND = CleanTypeEnum.ReplaceContentWithSafeContentAttachOriginal;
        private const CleanTypeEnum DEFAULT_CLEANTTYPE_OUTBOUND = CleanTypeEnum.DeleteEmail;
        private const CleanTypeEnum DEFAULT_CLEANTTYPE_INTERNAL = CleanTypeEnum.DeleteEmail;
        private const DetectionTypeEnum DEFAULT_DETECTIONTYPE = DetectionTypeEnum.Virus;
        private const ScanTypeEnum DEFAULT_SCANTYPE = ScanTypeEnum.Normal;
        private const HeuristicLevelEnum DEFAULT_HEURISTIC_LEVEL = HeuristicLevelEnum.Normal;

        #endregion

        /// <summary>
        /// Read-only and derived from the detection value, so they change only through
        /// DetectionType or the paths that recompute them.
        /// </summary>
        internal Boolean ScanSpyware
        {
            get { return this._scanSpyware; }
        }
        internal Boolean ScanVirus
        {
            get { return this._scanVirus; }
        }
        
        #region Properties: Public

        public CleanTypeEnum CleanTypeInbound
        {
            get { return this._cleanType_inbound; }
            set { this._cleanType_inbound = value; }
        }
        public CleanTypeEnum CleanTypeOutbound
        {
            get { return this._cleanType_outbound; }
            set { this._cleanType_outbound = value; }
        }
        public CleanTypeEnum CleanTypeInternal
        {
            get { return this._cleanType_internal; }
            set { this._cleanType_internal = value; }
        }
        public DetectionTypeEnum DetectionType
        {
            get { return this._detectionType; }
            // The only public way to change the two scan flags; for example, assigning Virus (1)
            // gives _scanVirus true and _scanSpyware false.
            set
            {
                this._detectionType = value;
                this._scanSpyware = (value & DetectionTypeEnum.Spyware) == DetectionTypeEnum.Spyware;
                this._scanVirus = (value & DetectionTypeEnum.Virus) == DetectionTypeEnum.Virus;
            }
        }
        public ScanTypeEnum ScanType
        {
            get { return this._scanType; }
            set { this._scanType = value; }
        }
        public HeuristicLevelEnum HeuristicLevel
        {
            get { return this._heuristicLevel; }
            set { this._heuristicLevel = value; }
        }

        #endregion

        #region Overrided: Settings

        public override UInt32 Version { get { return VERSION; } }

        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, UInt32 version)
        {
            // Reads the six bytes in exactly the order SerializeObjectDataCallback writes them,
            // with each read given its matching default.
            if (version == VERSION)
            {
                this._cleanType_inbound = (CleanTypeEnum)reader.ReadByte((Byte)DEFAULT_CLEANTTYPE_INBOUND);
                this._cleanType_outbound = (CleanTypeEnum)reader.ReadByte((Byte)DEFAULT_CLEANTTYPE_OUTBOUND);
                this._cleanType_internal = (CleanTypeEnum)reader.ReadByte((Byte)DEFAULT_CLEANTTYPE_INTERNAL);
                this._heuristicLevel = (HeuristicLevelEnum)reader.ReadByte((Byte)DEFAULT_HEURISTIC_LEVEL);
                this._scanType = (ScanTypeEnum)reader.ReadByte((Byte)DEFAULT_SCANTYPE);
                this._detectionType = (DetectionTypeEnum)reader.ReadByte((Byte)DEFAULT_DETECTIONTYPE);
            }
            else if (version == 2)
            {
                // Versions 2 and 1 stored only four bytes (inbound, heuristic, scan, detection),
                // so outbound and internal keep the values they already hold.
                this._cleanType_inbound = (CleanTypeEnum)reader.ReadByte((Byte)DEFAULT_CLEANTTYPE_INBOUND);
                this._heuristicLevel = (HeuristicLevelEnum)reader.ReadByte((Byte)DEFAULT_HEURISTIC_LEVEL);
                this._scanType = (ScanTypeEnum)reader.ReadByte((Byte)DEFAULT_SCANTYPE);
                this._detectionType = (DetectionTypeEnum)reader.ReadByte((Byte)DEFAULT_DETECTIONTYPE);
            }
            else if (version == 1)
            {
                this._cleanType_inbound = (CleanTypeEnum)reader.ReadByte((Byte)DEFAULT_CLEANTTYPE_INBOUND);
                this._heuristicLevel = (HeuristicLevelEnum)reader.ReadByte((Byte)DEFAULT_HEURISTIC_LEVEL);
                this._scanType = (ScanTypeEnum)reader.ReadByte((Byte)DEFAULT_SCANTYPE);
                this._detectionType = (DetectionTypeEnum)reader.ReadByte((Byte)DEFAULT_DETECTIONTYPE);

                // A version 1 record holding Virus alone (1) is upgraded to Virus | Spyware (3),
                // which turns spyware scanning on; the values 0, 2 and 3 are kept as read.
                if (this._detectionType == DetectionTypeEnum.Virus)
                {
                    this._detectionType = DetectionTypeEnum.Virus | DetectionTypeEnum.Spyware;
                }
            }
            // Runs after every branch, including an unknown version that read nothing, because the
            // branches assign the field directly and bypass the DetectionType setter.
            this._scanSpyware = (this._detectionType & DetectionTypeEnum.Spyware) == DetectionTypeEnum.Spyware;
            this._scanVirus = (this._detectionType & DetectionTypeEnum.Virus) == DetectionTypeEnum.Virus;
        }
        /// <summary>
        /// Six bytes in a fixed order; changing the order or the count needs a new VERSION and a
        /// matching read branch.
        /// </summary>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            writer.Write((Byte)this._cleanType_inbound);
            writer.Write((Byte)this._cleanType_outbound);
            writer.Write((Byte)this._cleanType_internal);
            writer.Write((Byte)this._heuristicLevel);
            writer.Write((Byte)this._scanType);
            writer.Write((Byte)this._detectionType);
        }

        /// <summary>
        /// Each attribute carries the enum's byte value under a fixed name, and JsonDeserialize
        /// reads the same six names.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer(
                    "Inbound",
                    (Byte)this._cleanType_inbound),
                writer.CreateAttributeSerializer(
                    "Outbound",
                    (Byte)this._cleanType_outbound),
                writer.CreateAttributeSerializer(
                    "Internal",
                    (Byte)this._cleanType_internal),
                writer.CreateAttributeSerializer(
                    "Heuristic",
                    (Byte)this._heuristicLevel),
                writer.CreateAttributeSerializer(
                    "Scan",
                    (Byte)this._scanType),
                writer.CreateAttributeSerializer(
                    "Detection",
                    (Byte)this._detectionType));
        }

        public void JsonDeserialize(JsonReader reader)
        {
            // Each attribute gets a setter lambda and the default for that field, and the lambdas
            // write the fields directly.
            reader.Deserialize(
                reader.CreateAttributeDeserializer(
                    "Inbound",
                    (v) => this._cleanType_inbound = (CleanTypeEnum)v,
                    (Byte)DEFAULT_CLEANTTYPE_INBOUND),
                reader.CreateAttributeDeserializer(
                    "Outbound",
                    (v) => this._cleanType_outbound = (CleanTypeEnum)v,
                    (Byte)DEFAULT_CLEANTTYPE_OUTBOUND),
                reader.CreateAttributeDeserializer(
                    "Internal",
                    (v) => this._cleanType_internal = (CleanTypeEnum)v,
                    (Byte)DEFAULT_CLEANTTYPE_INTERNAL),
                reader.CreateAttributeDeserializer(
                    "Heuristic",
                    (v) => this._heuristicLevel = (HeuristicLevelEnum)v,
                    (Byte)DEFAULT_HEURISTIC_LEVEL),
                reader.CreateAttributeDeserializer(
                    "Scan",
                    (v) => this._scanType = (ScanTypeEnum)v,
                    (Byte)DEFAULT_SCANTYPE),
                reader.CreateAttributeDeserializer(
                    "Detection",
                    (v) => this._detectionType = (DetectionTypeEnum)v,
                    (Byte)DEFAULT_DETECTIONTYPE));

            // Needed because the Detection lambda bypasses the property; without it the flags
            // would still reflect the previous detection value.
            this._scanSpyware = (this._detectionType & DetectionTypeEnum.Spyware) == DetectionTypeEnum.Spyware;
            this._scanVirus = (this._detectionType & DetectionTypeEnum.Virus) == DetectionTypeEnum.Virus;
        }

        #endregion

        #region Internal

        /// <summary>
        /// These byte values are what serialization stores and what the dialog's radio buttons
        /// post, so renumbering them changes the meaning of saved settings.
        /// </summary>
        public enum CleanTypeEnum : byte
        {
            ReplaceContentWithSafeContent = 0,
            ReplaceContentWithSafeContentAttachOriginal = 1,
            DeleteEmail = 2,
            LeaveEmailIntact = 3,
        }
        /// <summary>
        /// The valid combinations are 0 to 3; for example, 3 is Virus | Spyware.
        /// </summary>
        [Flags]
        public enum DetectionTypeEnum : byte
        {
            None = 0,
            Virus = 1,
            Spyware = 2,
            /// <summary>The names the filter's administration control gives <see cref="Virus"/> and <see cref="Spyware"/>.</summary>
            Antivirus = Virus,
            Anti_Spyware = Spyware,
        }
        /// <summary>
        /// Normal is 0, so a field left at its default byte is Normal.
        /// </summary>
        public enum HeuristicLevelEnum : byte
        {
            Normal = 0,
            Off = 1,
            High = 2,
        }
        public enum ScanTypeEnum : byte
        {
            Normal = 0,
            Quick = 1,
            Full = 2,
        }

        /// <summary>
        /// Accepts only the bytes 0, 1 and 2; any other byte cast into the enum, for example from
        /// stored data, fails.
        /// </summary>
        private static Boolean ValidateHeuristicLevelEnum(HeuristicLevelEnum value)
        {
            return (value == HeuristicLevelEnum.High) || (((Byte)value) == ((Byte)HeuristicLevelEnum.Normal)) || (value == HeuristicLevelEnum.Off);
        }
        private static Boolean ValidateScanTypeEnum(ScanTypeEnum value)
        {
            return (value == ScanTypeEnum.Full) || (((Byte)value) == ((Byte)ScanTypeEnum.Normal)) || (value == ScanTypeEnum.Quick);
        }
        /// <summary>
        /// Accepts None, either flag alone, or both (0 to 3); the alias members need no case
        /// because they share these values, and a value such as 4 fails.
        /// </summary>
        private static Boolean ValidateDetectionTypeEnum(DetectionTypeEnum value)
        {
            switch (value)
            {
                case DetectionTypeEnum.None:
                case DetectionTypeEnum.Spyware:
                case DetectionTypeEnum.Virus:
                case (DetectionTypeEnum.Virus | DetectionTypeEnum.Spyware):
                    {
                        return true;
                    }
            }

            return false;
        }
        private static Boolean ValidateCleanTypeEnum(CleanTypeEnum value)
        {
            return (value == CleanTypeEnum.DeleteEmail) || (value == CleanTypeEnum.LeaveEmailIntact) || (((Byte)value) == ((Byte)CleanTypeEnum.ReplaceContentWithSafeContent)) || (value == CleanTypeEnum.ReplaceContentWithSafeContentAttachOriginal);
        }

        #endregion

        #region IMailFilterProcessingResultCacheKeyBuilderParticipant Members

        /// <summary>
        /// Appends the six settings and the two derived flags in a fixed order, so every value that
        /// affects scanning takes part in the key.
        /// </summary>
        public void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
        {
            cacheKeyBuilder.Append(this._cleanType_inbound);
            cacheKeyBuilder.Append(this._cleanType_outbound);
            cacheKeyBuilder.Append(this._cleanType_internal);
            cacheKeyBuilder.Append(this._detectionType);
            cacheKeyBuilder.Append(this._scanType);
            cacheKeyBuilder.Append(this._heuristicLevel);
            cacheKeyBuilder.Append(this._scanSpyware);
            cacheKeyBuilder.Append(this._scanVirus);
        }

        #endregion

        #region ICloneable<IMailFilterSettings> Members

        /// <summary>
        /// Virtual so AntivirusFilterSettings can return its own type; this version builds a plain
        /// FenvonixFilterSettings.
        /// </summary>
        public virtual IMailFilterSettings Clone()
        {
            return new FenvonixFilterSettings(this);
        }

        #endregion

        #region ISettings Members

        /// <summary>
        /// True only when every enum field holds a defined value; it stops at the first failure and
        /// does not check that the scan flags agree with detection.
        /// </summary>
        public Boolean Validate()
        {
            return
                ValidateCleanTypeEnum(this._cleanType_inbound) &&
                ValidateCleanTypeEnum(this._cleanType_internal) &&
                ValidateCleanTypeEnum(this._cleanType_outbound) &&
                ValidateDetectionTypeEnum(this._detectionType) &&
                ValidateScanTypeEnum(this._scanType) &&
                ValidateHeuristicLevelEnum(this._heuristicLevel) ;
        }

        #endregion

        #region Variables: Private

        private CleanTypeEnum _cleanType_inbound = DEFAULT_CLEANTTYPE_INBOUND;
        private CleanTypeEnum _cleanType_outbound = DEFAULT_CLEANTTYPE_OUTBOUND;
        private CleanTypeEnum _cleanType_internal = DEFAULT_CLEANTTYPE_INTERNAL;
        private DetectionTypeEnum _detectionType = DEFAULT_DETECTIONTYPE;
        /// <summary>
        /// No initializer here: the default byte 0 is ScanTypeEnum.Normal and
        /// HeuristicLevelEnum.Normal, which matches their DEFAULT constants.
        /// </summary>
        private ScanTypeEnum _scanType;
        private HeuristicLevelEnum _heuristicLevel;
        /// <summary>
        /// False and true match DEFAULT_DETECTIONTYPE, which is Virus alone.
        /// </summary>
        private Boolean _scanSpyware = false;
        private Boolean _scanVirus = true;

        #endregion
    }
}

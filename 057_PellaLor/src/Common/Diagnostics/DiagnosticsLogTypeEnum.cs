/*
 * Defines named log-target flags as shared instances that carry a uint value and a description.
 * Callers test a flag by masking with & and comparing the result to the named instance. The &
 * operator combines the two raw values and maps the result back through ResolveType, which builds
 * a new instance only when no case matches. Equality then rests on the value comparison inherited
 * from ExEnum.
 */
using System;

namespace PellaLor.Common.Diagnostics
{
    public class DiagnosticsLogTypeEnum : UIntEnum
    {
        protected DiagnosticsLogTypeEnum(uint value, string description)
            : base(value, description)
        { }
        public static readonly DiagnosticsLogTypeEnum adUnspecified = new DiagnosticsLogTypeEnum(0x0, "adUnspecified");
        public static readonly DiagnosticsLogTypeEnum adDisabled = new DiagnosticsLogTypeEnum(0x2, "adDisabled");
        public static readonly DiagnosticsLogTypeEnum adWebSend = new DiagnosticsLogTypeEnum(0x4, "adWebSend");
        public static readonly DiagnosticsLogTypeEnum adFile = new DiagnosticsLogTypeEnum(0x8, "adFile");
        public static readonly DiagnosticsLogTypeEnum adEventLog = new DiagnosticsLogTypeEnum(0x10, "adEventLog");
        public static readonly DiagnosticsLogTypeEnum adAutoDelete = new DiagnosticsLogTypeEnum(0x20, "adAutoDelete");
        public static DiagnosticsLogTypeEnum operator &(DiagnosticsLogTypeEnum a, DiagnosticsLogTypeEnum b)
        {
            // Example: an instance with value 0x0A masked with adDisabled gives 0x2, which
            // resolves to adDisabled, so an == test against adDisabled holds.
            return ResolveType(a.Value & b.Value);
        }
        protected static DiagnosticsLogTypeEnum ResolveType(uint a)
        {
            switch (a)
            {
                case 0:
                    return adUnspecified;
                case 2:
                    return adDisabled;
                case 4:
                    return adWebSend;
                case 8:
                    return adFile;
                case 16:
                    return adEventLog;
                case 0x400:
                    return adAutoDelete;
                default:
                    return new DiagnosticsLogTypeEnum(a, Convert.ToString("Resolved:" + a));
            }
        }
    }
}

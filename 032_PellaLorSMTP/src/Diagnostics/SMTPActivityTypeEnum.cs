/*
 * Defines the SMTP-specific activity types as fixed singleton instances of the ActivityTypeEnum
 * base class, each built with its own power-of-two value and a name string. ResolveType turns a
 * raw value back into the matching instance and hands any value it does not know to the base
 * class's resolver.
 */
using System;

using PellaLor.Common.Diagnostics;

namespace PellaLor.SMTP.Diagnostics
{
  /// <summary>
  /// The class is sealed and its constructor is private, so the seven static fields are the only
  /// instances of this type that can exist.
  /// </summary>
  public sealed class SMTPActivityTypeEnum : ActivityTypeEnum
  {
    // SMTP
    public static readonly ActivityTypeEnum MessageDequeued = new SMTPActivityTypeEnum(0x0100, "MessageDequeued");
    public static readonly ActivityTypeEnum MessageEnqueued = new SMTPActivityTypeEnum(0x0200, "MessageEnqueued");
    public static readonly ActivityTypeEnum MessageBypassed = new SMTPActivityTypeEnum(0x0400, "MessageBypassed");
    public static readonly ActivityTypeEnum ClusterStartup = new SMTPActivityTypeEnum(0x0800, "ClusterStartup");
    public static readonly ActivityTypeEnum ClusterShutdown = new SMTPActivityTypeEnum(0x1000, "ClusterShutdown");
    public static readonly ActivityTypeEnum NotificationEmail = new SMTPActivityTypeEnum(0x2000, "NotificationEmail");
    public static readonly ActivityTypeEnum MessageRetry = new SMTPActivityTypeEnum(0x4000, "MessageRetry");

    /// <summary>
    /// Value and description are passed unchanged to the base class.
    /// </summary>
    private SMTPActivityTypeEnum(UInt32 value, string description):base(value, description)
    {
    }

    /// <summary>
    /// Each case returns the shared static instance, not a new one, so callers can compare by
    /// reference. For example, 0x0800 yields ClusterStartup, while 0x0001 falls through to the base
    /// resolver.
    /// </summary>
    private static ActivityTypeEnum ResolveType(UInt32 value)
    {
      switch (value)
      {
        case 0x0100 :
          return MessageDequeued;
        case 0x0200 :
          return MessageEnqueued;
        case 0x0400 :
          return MessageBypassed;
        case 0x0800 :
          return ClusterStartup;
        case 0x1000 :
          return ClusterShutdown;
        case 0x2000 :
          return NotificationEmail;
        case 0x4000 :
          return MessageRetry;

        default :
          return ActivityTypeEnum.ResolveType(value);
      }
    }
  }
}

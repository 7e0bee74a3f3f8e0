/*
 * Quarantined-email notification state stored as one byte: 0 not sent, 1 sent.
 */
namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Data
{
	public enum QuarantinedEmailNotificationStateEnum : byte
	{
		NotSent = 0,
		NotificationSent,
	}
}

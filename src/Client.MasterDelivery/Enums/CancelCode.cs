/*
 * Code sent with a cancel request; Unknown is its only value.
 */
namespace Client.MasterDelivery.Enums;

public enum CancelCode
{
    Unknown
}

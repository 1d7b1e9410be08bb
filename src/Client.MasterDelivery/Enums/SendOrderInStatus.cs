/*
 * Type of MasterDeliveryConfig.SendOrderInStatus; Newtonsoft writes it as a number.
 */
namespace Client.MasterDelivery.Enums;

public enum SendOrderInStatus
{
    Created,
    LockPrinted
}

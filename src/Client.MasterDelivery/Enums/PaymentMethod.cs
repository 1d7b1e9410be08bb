/*
 * How a delivery is paid; ToMDOrder always sets Prepaid.
 */
namespace Client.MasterDelivery.Enums;

public enum PaymentMethod
{
    Prepaid,
    Cash
}

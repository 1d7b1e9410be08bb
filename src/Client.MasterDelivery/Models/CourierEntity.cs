/*
 * Courier data inside an order reply; GetCourier returns it as it is.
 */
namespace Client.MasterDelivery.Models;

public class CourierEntity
{
    public string CourierName { get; set; }
    public string PhoneNumber { get; set; }
}

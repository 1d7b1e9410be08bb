/*
 * Order as the service returns it; GetOrder, CheckOrderStatus, GetCourier and CancelOrder all read
 * this shape.
 */
using Client.MasterDelivery.Enums;

namespace Client.MasterDelivery.Models;

public class ResponseOrderEntity
{
    public string Id { get; set; }
    public StatusOrder Status { get; set; }
    public CourierEntity Courier { get; set; }
    public string CancelReason { get; set; }
}

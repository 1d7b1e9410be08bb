/*
 * Pairs a service order id with the host delivery order id and the last known service status.
 */
using System;
using Client.MasterDelivery.Enums;

namespace Plugin.App.Models;

public class MasterDeliveryOrder
{
    public string MasterDeliveryId { get; set; }
    public Guid IikoDeliveryOrderId { get; set; }
    public StatusOrder MasterDeliveryStatus { get; set; }
}

/*
 * Settings read from MasterDelivery.json: the service root URL, two string lists and a send state.
 * The lists start empty, so they stay non-null when their keys are absent from the file.
 */
using System.Collections.Generic;
using Client.MasterDelivery.Enums;

namespace Client.MasterDelivery.Models;

public class MasterDeliveryConfig
{
    public string Server { get; set; }
    public List<string> DeliverySources { get; set; } = new();
    public List<string> PaymentTypes { get; set; } = new();
    public SendOrderInStatus SendOrderInStatus { get; set; }
}

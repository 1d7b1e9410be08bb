/*
 * Maps a host delivery order to the service's NewOrder. It copies the number, comment, client
 * name, phone and result sum, and it keeps only the items not marked deleted. Payment is always
 * Prepaid, and PlaceId is left unset.
 */
using System.Linq;
using Client.MasterDelivery.Enums;
using Client.MasterDelivery.Models.Order;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Extensions;

public static class DeliveryOrderExtensions
{
    /// <summary>
    /// A missing client or address gives a null name or address. A null part of an address still
    /// keeps its comma: Street "Main", House "1" and Flat null give "Main, 1, ".
    /// </summary>
    public static NewOrder ToMDOrder(this IDeliveryOrder order) => new()
    {
        Number = order.Number,
        Comment = order.Comment,
        Customer = new() { Name = order.Client?.Name, Phone = order.Phone },
        Delivery = new()
        {
            Address = order.Address is null
                ? null
                : $"{order.Address.Street}, {order.Address.House}, {order.Address.Flat}",
            PaymentMethod = PaymentMethod.Prepaid
        },
        Items = order.Items
            .Where(q => !q.Deleted)
            .Select(q => new OrderItem { Name = q.Product.Name, Amount = q.Amount, Sum = q.ResultSum })
            .ToList(),
        Sum = order.ResultSum
    };
}

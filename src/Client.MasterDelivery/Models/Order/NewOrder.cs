/*
 * Request body for creating an order, written with the property names as they stand. ToMDOrder
 * fills everything except PlaceId, which the caller sets; the test takes it from GetPlaceId.
 * Customer, Delivery and Items start non-null, so they serialize as objects and an array even when
 * left unset.
 */
using System.Collections.Generic;
using Client.MasterDelivery.Enums;

namespace Client.MasterDelivery.Models.Order;

public class NewOrder
{
    public string PlaceId { get; set; }
    public int Number { get; set; }
    public string Comment { get; set; }
    public Customer Customer { get; set; } = new();
    public Delivery Delivery { get; set; } = new();
    public List<OrderItem> Items { get; set; } = new();
    public decimal Sum { get; set; }
}

public class Customer
{
    public string Name { get; set; }
    public string Phone { get; set; }
}

public class Delivery
{
    public string Address { get; set; }
    public PaymentMethod PaymentMethod { get; set; }
}

public class OrderItem
{
    public string Name { get; set; }
    public decimal Amount { get; set; }
    public decimal Sum { get; set; }
}

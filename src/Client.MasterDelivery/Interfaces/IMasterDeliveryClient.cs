/*
 * Calls the plug-in makes to the delivery service: find a department's place, create an order,
 * read its state or courier, and cancel it.
 */
using System;
using Client.MasterDelivery.Enums;
using Client.MasterDelivery.Models;
using Client.MasterDelivery.Models.Order;

namespace Client.MasterDelivery.Interfaces;

public interface IMasterDeliveryClient
{
    string GetPlaceId(Guid departmentId);
    string CreateOrder(NewOrder order);
    StatusOrder? CheckOrderStatus(string id);
    ResponseOrderEntity GetOrder(string id);
    CourierEntity GetCourier(string id);
    bool CancelOrder(string id, CancelCode code, string comment);
}

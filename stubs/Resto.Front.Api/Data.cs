// Stand-in of the iikoFront plug-in API: the data the host hands to plug-ins.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;

namespace Resto.Front.Api.Data.Common
{
    public enum EntityEventType { Insert, Update }
}

namespace Resto.Front.Api.Data.Brd
{
    public enum DeliveryStatus { New, Ready, Sent, Closed }

    public interface IDeliveryCancelCause
    {
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }

    public interface IUser
    {
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderItemStatus { Added, LockPrinted }

    public enum PaymentStatus { New, Confirmed }

    public enum WriteoffType { None, Writeoff }

    public interface IDeliveryOrder
    {
        Guid Id { get; }
        int Number { get; }
        DeliveryStatus DeliveryStatus { get; }
        string OriginName { get; }
        DateTime? PrintTime { get; }
        IClient Client { get; }
        string Phone { get; }
        IAddress Address { get; }
        string Comment { get; }
        string CancelComment { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
    }

    public interface IClient
    {
        string Name { get; }
    }

    public interface IAddress
    {
        string Street { get; }
        string House { get; }
        string Flat { get; }
    }

    public interface IOrderItem
    {
        IProduct Product { get; }
        decimal Amount { get; }
        decimal ResultSum { get; }
        OrderItemStatus Status { get; }
        DateTime? PrintTime { get; }
        bool Deleted { get; }
    }

    public interface IProduct
    {
        string Name { get; }
    }

    public interface IPaymentItem
    {
        IPaymentType Type { get; }
        PaymentStatus Status { get; }
    }

    public interface IPaymentType
    {
        string Name { get; }
    }

    public interface IRemovalType
    {
        WriteoffType WriteoffType { get; }
    }
}

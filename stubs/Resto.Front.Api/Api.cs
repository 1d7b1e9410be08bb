// Stand-in of the iikoFront plug-in API (the host program that loads this plug-in): API surface only, no behaviour.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;

namespace Resto.Front.Api;

public interface IFrontPlugin : IDisposable
{
}

public static class PluginContext
{
    public static IOperationService Operations { get; set; }
    public static INotificationService Notifications { get; set; }
}

public interface INotificationService
{
    IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; }
}

public class EntityChangedEventArgs<T>
{
    public EntityChangedEventArgs(T entity, EntityEventType eventType)
    {
        Entity = entity;
        EventType = eventType;
    }

    public T Entity { get; }
    public EntityEventType EventType { get; }
}

public interface IOperationService
{
    ICredentials GetCredentials();
    Guid GetDepartmentId();
    IReadOnlyList<IUser> GetCouriers();
    IReadOnlyList<IDeliveryCancelCause> GetDeliveryCancelCauses();
    IReadOnlyList<IRemovalType> GetActiveRemovalTypes();
    IDeliveryOrder GetDeliveryOrderById(Guid id);
    IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool markedAsDelete);
    void PrepareDeliveryForSending(ICredentials credentials, IDeliveryOrder order, bool printBill);
    void ChangeDeliveryCourier(bool confirmed, IDeliveryOrder order, IUser courier, ICredentials credentials);
    void SendDelivery(ICredentials credentials, IDeliveryOrder order);
    void CancelNewDelivery(ICredentials credentials, IDeliveryOrder order, IDeliveryCancelCause cause, string userComment);
    void PrintOrderItems(ICredentials credentials, IDeliveryOrder order, IReadOnlyList<IOrderItem> items);
    IEditSession CreateEditSession();
    void SubmitChanges(ICredentials credentials, IEditSession session);
    string TryGetOrderExternalDataByKey(IDeliveryOrder order, string key);
    void AddOrderExternalData(string key, string value, bool isPublic, IDeliveryOrder order, ICredentials credentials);
    void DeleteOrderExternalData(string key, IDeliveryOrder order, ICredentials credentials);
}

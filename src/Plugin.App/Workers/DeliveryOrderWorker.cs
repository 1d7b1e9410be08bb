/*
 * Bridges delivery orders on the front terminal with a remote delivery service reached through
 * `_client`. Inserted and updated delivery orders arrive as notifications and are throttled per
 * order id. They are then filtered by origin name and the configured send status, and SendOrder
 * posts them and records the pair of ids in `_masterDeliveryOrders` and in the order's external
 * data. Every 30 seconds CheckOrder polls the remote status of each tracked order and dispatches
 * changes through `_statusOrderHandlers`, while DeleteDeliveryOrder cancels the orders queued in
 * `_deletedOrders` on the remote side. On startup Initialize rebuilds the tracked list from the
 * stored external data, so tracking survives a restart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Autofac;
using Client.MasterDelivery.Enums;
using Client.MasterDelivery.Interfaces;
using Client.MasterDelivery.Models;
using Client.MasterDelivery.Models.Order;
using LazyCache;
using Newtonsoft.Json;
using Plugin.App.Extensions;
using Plugin.App.Models;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Polly;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Extensions;
using Serilog;
using DeliveryStatus = Resto.Front.Api.Data.Brd.DeliveryStatus;
using DynamicData;

namespace Plugin.App.Workers;

[Precreation]
public class DeliveryOrderWorker : IWorker, IDisposable
{
    /// <summary>
    /// Key under which the serialized MasterDeliveryOrder is kept in an order's external data;
    /// AddInformation writes it, RemoveInformation deletes it and Initialize reads it back to
    /// restore tracking.
    /// </summary>
    private const string ExternalDataKey = "MasterDelivery";

    /// <summary>
    /// Wires every subscription: configuration reloads, three filters over delivery-order
    /// notifications, the startup load and the 30-second polling timer. All of them are collected
    /// in `_disposable`, so Dispose stops them together.
    /// </summary>
    public DeliveryOrderWorker(
        ILogger logger,
        ICredentials credentials,
        INotificationService notificationService,
        IAppCache cache,
        IOperationService operationService,
        IMasterDeliveryClient masterDeliveryClient,
        BaseConfigurationService<MasterDeliveryConfig> configurationService)
    {
        this._logger = logger;
        this._credentials = credentials;
        this._operationService = operationService;
        this._client = masterDeliveryClient;
        this._cache = cache;

        // Lets WPF bindings observe `_deletedOrders` while it changes on background threads,
        // provided the changes are made under `_deletedOrdersLock`.
        BindingOperations.EnableCollectionSynchronization(_deletedOrders, _deletedOrdersLock);

        // Only configurations with a non-empty Server trigger a reload. A new client is resolved
        // from the container with that configuration and replaces `_client` for all later calls. A
        // null source or payment list falls back to an empty list, so no origin is accepted and no
        // payment is treated as cash.
        configurationService.Changed
            .Where(q => q is not null && !string.IsNullOrEmpty(q.Server))
            .Subscribe(conf =>
            {
                _client = PluginContext.Container.Resolve<IMasterDeliveryClient>(
                    new NamedParameter("configuration", conf));
                _deliverySource = conf.DeliverySources ?? new();
                _paymentTypes = conf.PaymentTypes ?? new();
                _sendOrderInStatus = conf.SendOrderInStatus;
            })
            .DisposeWith(_disposable);

        // Reads the current configuration once so the filters are set before any notification is
        // handled; unlike the reload path, this keeps the injected client and does not check
        // Server.
        var conf = configurationService.Get();
        _deliverySource = conf.DeliverySources ?? new();
        _paymentTypes = conf.PaymentTypes ?? new();
        _sendOrderInStatus = conf.SendOrderInStatus;

        // Maps each remote status to its reaction, and two cancel statuses share OrderCanceled.
        // Statuses without an entry, such as WaitingCookWorker set by SendOrder, are still
        // recorded by CheckOrder but trigger nothing.
        _statusOrderHandlers = new()
        {
            { StatusOrder.CourierOnWay, CourierAccepted },
            { StatusOrder.OrderCanceled, OrderCanceled },
            { StatusOrder.PaymentError, PaymentError },
            { StatusOrder.ProblemOrder, ProblemOrder },
            { StatusOrder.CancelOrder, OrderCanceled },
            { StatusOrder.OrderDelivered, OrderDelivered },
            { StatusOrder.OrderIsReady, CourierReceivedOrder }
        };
        
        // Insert events are grouped by order id and throttled per group. CreateDeliveryOrder runs
        // once, with the last event, after an order has been quiet for 30 seconds, and events for
        // different orders do not delay each other.
        notificationService.DeliveryOrderChanged
            .Where(q => q.EventType.Equals(EntityEventType.Insert))
            .GroupBy(q => q.Entity.Id)
            .SelectMany(q => q.Throttle(TimeSpan.FromSeconds(30), Scheduler.Default))
            .Subscribe(CreateDeliveryOrder)
            .DisposeWith(_disposable);
        
        // Same grouping for updates with a 5-second quiet period; for example, three edits of one
        // order at 0 s, 2 s and 4 s yield a single UpdateDeliveryOrder call at about 9 s.
        notificationService.DeliveryOrderChanged
            .Where(q => q.EventType.Equals(EntityEventType.Update))
            .GroupBy(q => q.Entity.Id)
            .SelectMany(q => q.Throttle(TimeSpan.FromSeconds(5), Scheduler.Default))
            .Subscribe(UpdateDeliveryOrder)
            .DisposeWith(_disposable);
        
        // Any event, insert or update, whose order is Closed queues the id for remote
        // cancellation; the Any check under the lock keeps each id in the queue at most once.
        notificationService.DeliveryOrderChanged
            .Where(q => q.Entity.DeliveryStatus.Equals(DeliveryStatus.Closed))
            .Subscribe(args =>
            {
                _logger.Information($"Заказ №{args.Entity.Number}, был помечен как удаляемый");
                
                lock (_deletedOrdersLock)
                {
                    if (!_deletedOrders.Any(q => q.Equals(args.Entity.Id)))
                    {
                        _deletedOrders.Add(args.Entity.Id);
                    }
                }
            })
            .DisposeWith(_disposable);

        // Loading runs off the constructor thread, so notifications and timer ticks can arrive
        // before the tracked orders are restored.
        Observable.Start(Initialize);

        // Each tick refreshes statuses first and then processes the deletion queue, so an order
        // that CheckOrder finds Closed is cancelled remotely in the same tick.
        Observable.Interval(TimeSpan.FromSeconds(30))
            .Subscribe(_ =>
            {
                CheckOrder();
                DeleteDeliveryOrder();
            })
            .DisposeWith(_disposable);
    }

    /// <summary>
    /// Reacts to the courier-on-way status only while the order has no print time: it is then
    /// confirmed and sent to the kitchen, with the courier's name and phone from the remote service
    /// as the log text.
    /// </summary>
    private void CourierAccepted(MasterDeliveryOrder orderInfo, IDeliveryOrder order)
    {
        if (!order.PrintTime.HasValue)
        {
            var courier = _client.GetCourier(orderInfo.MasterDeliveryId);

            SendOrderToKitchen(
                orderId: orderInfo.IikoDeliveryOrderId,
                comment: $"На заказ №{order.Number} назначен курьер {courier.CourierName}, тел: {courier.PhoneNumber}");
        }
    }

    /// <summary>
    /// Moves the order through the front states: a New order is first prepared for sending, then a
    /// Ready order gets the courier from `_operationService.GetCourier(_cache)` and is sent. Each
    /// state change is followed by a 5-second pause and a fresh read of the order, so the next
    /// check sees the updated status.
    /// </summary>
    private void CourierReceivedOrder(MasterDeliveryOrder orderInfo, IDeliveryOrder order)
    {
        if (order.DeliveryStatus.Equals(DeliveryStatus.New))
        {
            _operationService.PrepareDeliveryForSending(_credentials, order, false);
            Thread.Sleep(TimeSpan.FromSeconds(5));
            order = _operationService.GetDeliveryOrderById(order.Id);
        }

        var courier = _client.GetCourier(orderInfo.MasterDeliveryId);

        if (order.DeliveryStatus.Equals(DeliveryStatus.Ready))
        {
            _operationService.ChangeDeliveryCourier(
                confirmed: true,
                order: order,
                courier: _operationService.GetCourier(_cache),
                credentials: _credentials);
            Thread.Sleep(TimeSpan.FromSeconds(5));
            order = _operationService.GetDeliveryOrderById(order.Id);
            _operationService.SendDelivery(_credentials, order);
        }

        // This log line is written even when the order was in neither state and nothing was
        // changed.
        _logger?.Information(
            "Заказ №{0} был отправлен клиенту.\r\nКурьер - {1}\r\nТелефон - {2}",
            order.Number,
            courier.CourierName,
            courier.PhoneNumber);
    }

    /// <summary>
    /// The payment-error and problem statuses both fetch the remote order and use its CancelReason
    /// as the problem comment; the order stays tracked.
    /// </summary>
    private void PaymentError(MasterDeliveryOrder orderInfo, IDeliveryOrder order)
    {
        var mdOrder = _client.GetOrder(orderInfo.MasterDeliveryId);

        OrderMarkProblem(comment: mdOrder.CancelReason, order: order);
        _logger?.Information("Заказ {0} был помечен проблемным из-за проблем с оплатой", order.Number);
    }

    private void ProblemOrder(MasterDeliveryOrder orderInfo, IDeliveryOrder order)
    {
        var mdOrder = _client.GetOrder(orderInfo.MasterDeliveryId);
        OrderMarkProblem(comment: mdOrder.CancelReason, order: order);
    }

    /// <summary>
    /// If any payment is already confirmed, the order is only marked as a problem, with the remote
    /// reason. Otherwise printed, non-deleted items are removed first and the new delivery is
    /// cancelled with the cause taken from the cache. On any failure the order is marked as a
    /// problem instead, using the remote reason when it was fetched. In every case the stored
    /// external data is removed and the order stops being tracked.
    /// </summary>
    private void OrderCanceled(MasterDeliveryOrder orderInfo, IDeliveryOrder order)
    {
        ResponseOrderEntity mdOrder = null;
        try
        {
            mdOrder = _client.GetOrder(orderInfo.MasterDeliveryId);

            if (order.Payments.Any(q => q.Status == PaymentStatus.Confirmed))
            {
                OrderMarkProblem(comment: "ЗАКАЗ ОТМЕНЕН: " + mdOrder.CancelReason, order: order);
            }
            else
            {
                var printedItems = order.Items
                    .Where(q => q.PrintTime.HasValue && !q.Deleted)
                    .ToList();

                if (printedItems.Count > 0)
                {
                    var session = PluginContext.Operations.CreateEditSession();
                    // Takes the last active removal type whose write-off type is Writeoff. Last
                    // throws when there is none, which lands in the catch and marks the order as a
                    // problem.
                    var removalType = PluginContext.Operations.GetActiveRemovalTypes()
                        .Last(rt => rt.WriteoffType.Equals(WriteoffType.Writeoff));

                    session.DeletePrintedOrderItems(
                        mdOrder.CancelReason,
                        WriteoffOptions.WithoutWriteoff(removalType),
                        order,
                        printedItems);
                    PluginContext.Operations.SubmitChanges(_credentials, session);
                    // Reloads the order after submitting, so the cancellation below works on the
                    // state without the deleted items.
                    order = PluginContext.Operations.GetDeliveryOrderById(order.Id);
                }

                _operationService.CancelNewDelivery(
                    credentials: _credentials,
                    order: order,
                    cause: _operationService.GetCancelCause(_cache),
                    userComment: mdOrder.CancelReason);
            }

            _logger?.Information("Заказ {0} был отменен - {1}", order.Number, mdOrder.CancelReason);
        }
        catch (Exception e)
        {
            _logger?.Error(e, "При отмене заказа №{0} произошел сбой: {1}", order.Number,
                e.Message);
            OrderMarkProblem(mdOrder?.CancelReason ?? "Необходимо отменить заказ вручную", order);
        }

        Observable.Start(() => { RemoveInformation(orderInfo.IikoDeliveryOrderId); });

        // CheckOrder iterates over a copy, so removing the entry here does not disturb its loop;
        // CheckOrder then stores the status on the detached entry only.
        _masterDeliveryOrders.Remove(orderInfo);
    }

    /// <summary>
    /// Marks a Sent order as delivered, with the current local time as the actual delivery time; in
    /// any other front status the remote status is only recorded by CheckOrder.
    /// </summary>
    private void OrderDelivered(MasterDeliveryOrder orderInfo, IDeliveryOrder order)
    {
        if (order.DeliveryStatus.Equals(DeliveryStatus.Sent))
        {
            var session = _operationService.CreateEditSession();
            session.SetDeliveryDelivered(order);
            session.ChangeDeliveryActualDeliverTime(DateTime.Now, order);
            _operationService.SubmitChanges(_credentials, session);

            _logger?.Information("Заказ {0} был доставлен", order.Number);
        }
    }

    /// <summary>
    /// Cancels one queued order on the remote service and reports whether it may leave the queue. A
    /// tracked order returns true even when the remote call returns false, but it then stays
    /// tracked and keeps its external data. An untracked order is dropped only when it is Closed,
    /// after its external data is cleared. Any other failure keeps it queued for the next tick.
    /// </summary>
    private bool DeleteDeliveryOrder(Guid orderId)
    {
        var order = _operationService.GetDeliveryOrderById(orderId);

        try
        {
            var orderInfo = _masterDeliveryOrders.FirstOrDefault(q => q.IikoDeliveryOrderId.Equals(order.Id)) ??
                           throw new ArgumentException(
                               $"Удаляемый заказ №{order.Number} не был найден в списке обрабатываемых службой заказах");

            // The front cancel comment is sent as the reason, with a fixed fallback when it is
            // null.
            if (_client.CancelOrder(orderInfo.MasterDeliveryId, CancelCode.Unknown, order.CancelComment ?? "Unknown cancel comment"))
            {
                _masterDeliveryOrders.Remove(orderInfo);
                Observable.Start(() => { RemoveInformation(orderInfo.IikoDeliveryOrderId); });
            }

            return true;
        }
        catch (ArgumentException)
        {
            if (order.DeliveryStatus.Equals(DeliveryStatus.Closed))
            {
                Observable.Start(() => { RemoveInformation(order.Id); });

                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            _logger?.Error(e, e.Message);
            return false;
        }
    }

    /// <summary>
    /// Works on a snapshot, so the remote calls run outside the lock and new ids can be queued
    /// meanwhile; only the ids that returned true are removed afterwards. For example, queue {A, B}
    /// with A true and B false leaves {B} plus anything added during the pass.
    /// </summary>
    private void DeleteDeliveryOrder()
    {
        var list = new List<Guid>();
        List<Guid> deletedOrders;

        lock (_deletedOrdersLock)
        {
            deletedOrders = _deletedOrders.ToList();
        }

        if (deletedOrders.Any())
        {
            foreach (var q in deletedOrders)
            {
                if (DeleteDeliveryOrder(q))
                {
                    list.Add(q);
                }
            }
        }

        lock (_deletedOrdersLock)
        {
            // Removes only the ids processed successfully in this pass, under the same lock used
            // by the producers.
            _deletedOrders.Remove(list);
        }
    }

    /// <summary>
    /// Polls each tracked order. An order missing on the front, or one with no remote status, is
    /// logged and skipped for this tick, and a Closed order is queued for deletion. Otherwise a
    /// changed remote status runs its handler and is then stored on the entry, so the handler does
    /// not run again while the status stays the same.
    /// </summary>
    private void CheckOrder()
    {
        if (_masterDeliveryOrders.Count > 0)
        {
            // Iterates over a copy because handlers such as OrderCanceled remove entries from the
            // tracked list.
            foreach (var order in _masterDeliveryOrders.ToList())
            {
                try
                {
                    var curOrder = _operationService.GetDeliveryOrderById(order.IikoDeliveryOrderId) ??
                                   throw new ArgumentException(
                                       $"Не удалось найти в системе закза с id - {order.IikoDeliveryOrderId}");
                    if (!curOrder.DeliveryStatus.Equals(DeliveryStatus.Closed))
                    {
                        var mdStatus = _client.CheckOrderStatus(order.MasterDeliveryId);

                        if (mdStatus is null)
                        {
                            throw new ArgumentException(
                                $"Не удалось получить статус для заказа от службы МД:\r\rIiko - {order.IikoDeliveryOrderId}\r\nMaster Delivery - {order.MasterDeliveryId}");
                        }

                        if (order.MasterDeliveryStatus == mdStatus)
                        {
                            continue;
                        }

                        if (_statusOrderHandlers.TryGetValue(mdStatus.Value, out var orderHandler))
                        {
                            // If the handler throws, the catch below skips the status assignment,
                            // so the same status is handled again on the next tick.
                            orderHandler(order, curOrder);
                        }

                        order.MasterDeliveryStatus = mdStatus.Value;
                    }
                    else
                    {
                        lock (_deletedOrdersLock)
                        {
                            if (!_deletedOrders.Any(q => q.Equals(curOrder.Id)))
                            {
                                _deletedOrders.Add(curOrder.Id);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger?.Error(e, e.Message);
                }
            }
        }
    }

    /// <summary>
    /// Runs on a background scheduler and returns at once. It sets the confirm time to now, submits
    /// that change and then prints the cooking items. Failures are logged here as warnings and do
    /// not surface in CourierAccepted.
    /// </summary>
    private void SendOrderToKitchen(Guid orderId, string comment)
    {
        Observable.Start(() =>
        {
            try
            {
                var order = PluginContext.Operations.GetDeliveryOrderById(orderId) ??
                            throw new ArgumentNullException("confirmOrder", $"не удалось найти заказ {orderId}");

                var session = PluginContext.Operations.CreateEditSession();
                session.ChangeDeliveryConfirmTime(DateTime.Now, order);
                PluginContext.Operations.SubmitChanges(_credentials, session);

                PluginContext.Operations.PrintOrderItems(_credentials, order,
                    order.GetOrderCookingItems());

                _logger?.Information(comment);
                _logger?.Information($"Заказ {order.Number} был передан на кухню");
            }
            catch (Exception e)
            {
                _logger?.Warning(e, "При попытке отправить заказ на кухню произошел сбой: {ExMessage}", e.Message);
                throw;
            }
        });
    }

    /// <summary>
    /// Sends a newly inserted order only when it is New and sending on creation is configured.
    /// Orders already queued for deletion, or whose origin name is not in the configured sources
    /// (compared case-insensitively in the current culture), are ignored. Any failure after the
    /// order was loaded marks it as a problem with the exception message.
    /// </summary>
    private void CreateDeliveryOrder(EntityChangedEventArgs<IDeliveryOrder> args)
    {
        IDeliveryOrder order = null;
        try
        {
            order = _operationService.GetDeliveryOrderById(args.Entity.Id) ??
                    throw new ArgumentNullException(nameof(order),
                        $"Не удалось получить заказ доставки с ID {args.Entity.Id}");

            _logger.Information(
                $"На терминале был создан заказ №{order.Number} от доставки {order.OriginName}");

            lock (_deletedOrdersLock)
            {
                if (_deletedOrders.Any(q => q.Equals(args.Entity.Id)) || !_deliverySource.Contains(order.OriginName,
                        StringComparer.CurrentCultureIgnoreCase))
                {
                    return;
                }
            }

            if (order.DeliveryStatus.Equals(DeliveryStatus.New) &&
                _sendOrderInStatus.Equals(SendOrderInStatus.Created))
            {
                SendOrder(order);
            }
        }
        catch (Exception e)
        {
            if (order is not null)
            {
                OrderMarkProblem(e.Message, order);
            }

            _logger?.Error(e, e.Message);
        }
    }

    private void UpdateDeliveryOrder(EntityChangedEventArgs<IDeliveryOrder> args)
    {
        // Tracked orders are skipped, so an update never sends an order a second time.
        if (_masterDeliveryOrders.Any(q => q.IikoDeliveryOrderId.Equals(args.Entity.Id)))
        {
            return;
        }

        IDeliveryOrder order = null;
        try
        {
            order = _operationService.GetDeliveryOrderById(args.Entity.Id) ??
                    throw new ArgumentNullException(nameof(order),
                        $"Не удалось получить заказ доставки с ID {args.Entity.Id}");

            if (order.DeliveryStatus.Equals(DeliveryStatus.Closed))
            {
                return;
            }

            lock (_deletedOrdersLock)
            {
                if (_deletedOrders.Any(q => q.Equals(args.Entity.Id)) || !_deliverySource.Contains(order.OriginName,
                        StringComparer.CurrentCultureIgnoreCase))
                {
                    return;
                }
            }

            // The order is sent once any item is lock-printed, provided the configured send status
            // is LockPrinted.
            if (order.Items.Any(q => q.Status.Equals(OrderItemStatus.LockPrinted)) &&
                _sendOrderInStatus.Equals(SendOrderInStatus.LockPrinted))
            {
                SendOrder(order);
            }
        }
        catch (Exception e)
        {
            if (order is not null)
            {
                OrderMarkProblem(e.Message, order);
            }

            _logger?.Error(e, e.Message);
        }
    }

    /// <summary>
    /// Converts the front order, posts it and starts tracking it. If any payment type name is in
    /// the configured list (compared ignoring case), the payment method becomes cash. A null place
    /// id or order id throws before anything is tracked, and the callers then mark the order as a
    /// problem. The new entry starts as WaitingCookWorker, which has no handler, so CheckOrder acts
    /// only on later statuses.
    /// </summary>
    private void SendOrder(IDeliveryOrder deliveryOrder)
    {
        var newOrder = deliveryOrder.ToMDOrder();

        if (deliveryOrder.Payments.Any(payment => _paymentTypes.Contains(payment.Type.Name,
                StringComparer.OrdinalIgnoreCase)))
        {
            newOrder.Delivery.PaymentMethod = PaymentMethod.Cash;
        }

        newOrder.PlaceId = _client.GetPlaceId(_operationService.GetDepartmentId()) ??
                           throw new ArgumentNullException("PlaceId",
                               "Не удалось получить ID ресторана в Master Delivery");

        var newOrderId = _client.CreateOrder(newOrder) ??
                         throw new ArgumentNullException("newOrderId",
                             "Не удалось получить ID для нового заказа доставки от службы Master Delivery");

        var masterDeliveryOrderInfo = new MasterDeliveryOrder
        {
            MasterDeliveryId = newOrderId,
            IikoDeliveryOrderId = deliveryOrder.Id,
            MasterDeliveryStatus = StatusOrder.WaitingCookWorker
        };

        _masterDeliveryOrders.Add(masterDeliveryOrderInfo);

        // Stores the entry in the order's external data in the background, so Initialize can
        // restore it after a restart.
        Observable.Start(() => { AddInformation(masterDeliveryOrderInfo.IikoDeliveryOrderId, masterDeliveryOrderInfo); });
        
        _logger?.Information("Заказ {0} был передан в службу Master Delivery \r\n {1}",
            deliveryOrder.Number, masterDeliveryOrderInfo.ToJson(Formatting.Indented));
    }

    /// <summary>
    /// Sets both the problem comment and the problem flag in one edit session; a null order is
    /// ignored.
    /// </summary>
    private void OrderMarkProblem(string comment, IDeliveryOrder order)
    {
        if (order is {})
        {
            var session = _operationService.CreateEditSession();
            session.ChangeDeliveryProblemComment(comment, order);
            session.ChangeDeliveryProblemStatus(true, order);
            _operationService.SubmitChanges(_credentials, session);
            _logger?.Information("Заказ {0} был помечен проблемным по причине - {1}", order.Number,
                comment);
        }
    }

    /// <summary>
    /// Restores state from the orders not marked as deleted. Each order with stored external data
    /// is queued for deletion when Closed, or otherwise deserialized back into the tracked list. A
    /// failure on one order is logged and the loop moves on to the next.
    /// </summary>
    private void Initialize()
    {
        Task.Factory.StartNew(() =>
        {
            foreach (var deliveryOrder in _operationService.GetDeliveryOrders(markedAsDelete: false))
            {
                try
                {
                    var jsonInfo =
                        _operationService.TryGetOrderExternalDataByKey(deliveryOrder, ExternalDataKey);

                    if (!string.IsNullOrEmpty(jsonInfo))
                    {
                        if (deliveryOrder.DeliveryStatus.Equals(DeliveryStatus.Closed))
                        {
                            lock (_deletedOrdersLock)
                            {
                                _deletedOrders.Add(deliveryOrder.Id);
                            }
                        }
                        else
                        {
                            _masterDeliveryOrders.Add(jsonInfo.GetObjectFromJson<MasterDeliveryOrder>());
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, e.Message);
                }
            }
        });
        _logger.Information("Initialize MD worker, load {0} order", _masterDeliveryOrders.Count);
    }
    
    /// <summary>
    /// Writes data as indented JSON under ExternalDataKey, retrying up to 20 times after the first
    /// attempt and logging each retry. If the order cannot be found or all 21 attempts fail, the
    /// error is only logged.
    /// </summary>
    private void AddInformation(Guid orderId, object data)
    {
        try
        {
            const int retryCount = 20;
            var order = _operationService.GetDeliveryOrderById(orderId) ??
                        throw new ArgumentNullException("order",
                            $"Не удалось получить заказ доставки с ID {orderId}");

            Policy.Handle<Exception>()
                .Retry(retryCount, (_, i, _) =>
                {
                    _logger.Information($"[{i}/{retryCount}] Попытка записи информации к заказу №{order.Number}");
                })
                .Execute(() =>
                {
                    _operationService.AddOrderExternalData(ExternalDataKey, data.ToJson(Formatting.Indented), false,
                        order: order, credentials: _credentials);
                });
        }
        catch (Exception e)
        {
            _logger.Error(e, "При попытке добавить информацию к заказу {0}, произошел сбой: {1}",
                orderId, e.Message);
        }
    }

    /// <summary>
    /// Deletes the stored entry only when the key is present, so calling it on an order without
    /// data does nothing; the retries and logging follow AddInformation.
    /// </summary>
    private void RemoveInformation(Guid orderId)
    {
        try
        {
            const int retryCount = 20;
            var order = _operationService.GetDeliveryOrderById(orderId) ??
                        throw new ArgumentNullException("order",
                            $"Не удалось получить заказ доставки с ID {orderId}");

            Policy.Handle<Exception>()
                .Retry(retryCount, (_, i, _) =>
                {
                    _logger.Information($"[{i}/{retryCount}] Попытка удалить информацию у заказа №{order.Number}");
                })
                .Execute(() =>
                {
                    if (_operationService.TryGetOrderExternalDataByKey(order, ExternalDataKey) is not null)
                    {
                        _operationService.DeleteOrderExternalData(ExternalDataKey, order, _credentials);
                    }
                });
        }
        catch (Exception e)
        {
            _logger.Error(e, "При попытке удалить информацию у заказа {0}, произошел сбой: {1}", orderId,
                e.Message);
        }
    }

    /// <summary>
    /// Ends all subscriptions and the polling timer; background work that has already started keeps
    /// running.
    /// </summary>
    public void Dispose()
    {
        _disposable?.Dispose();
    }

    /// <summary>
    /// Keyed by remote status and read only by CheckOrder.
    /// </summary>
    private readonly Dictionary<StatusOrder, StatusOrderHandler> _statusOrderHandlers;
    private readonly CompositeDisposable _disposable = new();
    /// <summary>
    /// Orders posted to the remote service and not yet finished; each pairs the front id with the
    /// remote id and the last remote status seen.
    /// </summary>
    private readonly ObservableCollection<MasterDeliveryOrder> _masterDeliveryOrders = new();
    /// <summary>
    /// Front ids waiting for remote cancellation, guarded by `_deletedOrdersLock` and filled by the
    /// Closed filter, CheckOrder and Initialize.
    /// </summary>
    private readonly ObservableCollection<Guid> _deletedOrders = new();
    private readonly object _deletedOrdersLock = new();

    private readonly ILogger _logger;

    /// <summary>
    /// Not readonly because a configuration reload replaces it.
    /// </summary>
    private IMasterDeliveryClient _client;

    private readonly IOperationService _operationService;
    private readonly ICredentials _credentials;
    private readonly IAppCache _cache;

    /// <summary>
    /// Chooses whether orders are sent on creation (New status) or once an item becomes
    /// lock-printed.
    /// </summary>
    private SendOrderInStatus _sendOrderInStatus;

    /// <summary>
    /// Origin names whose orders are accepted for sending.
    /// </summary>
    private List<string> _deliverySource;
    /// <summary>
    /// Payment type names that switch the remote payment method to cash.
    /// </summary>
    private List<string> _paymentTypes;

    private delegate void StatusOrderHandler(MasterDeliveryOrder orderInfo, IDeliveryOrder order);
}

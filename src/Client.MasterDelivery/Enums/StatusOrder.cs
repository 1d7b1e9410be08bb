/*
 * Order state read from ResponseOrderEntity.Status and kept in MasterDeliveryOrder.
 */
namespace Client.MasterDelivery.Enums;

public enum StatusOrder
{
    WaitingCookWorker,
    CourierOnWay,
    OrderIsReady,
    OrderDelivered,
    OrderCanceled,
    CancelOrder,
    PaymentError,
    ProblemOrder
}

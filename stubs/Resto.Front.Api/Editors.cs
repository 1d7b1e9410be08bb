// Stand-in of the iikoFront plug-in API: editing orders and the helpers the host gives plug-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Editors
{
    public interface IEditSession
    {
        void DeletePrintedOrderItems(string comment, WriteoffOptions writeoffOptions, IDeliveryOrder order, IEnumerable<IOrderItem> items);
        void SetDeliveryDelivered(IDeliveryOrder order);
        void ChangeDeliveryActualDeliverTime(DateTime time, IDeliveryOrder order);
        void ChangeDeliveryConfirmTime(DateTime time, IDeliveryOrder order);
        void ChangeDeliveryProblemComment(string comment, IDeliveryOrder order);
        void ChangeDeliveryProblemStatus(bool hasProblem, IDeliveryOrder order);
    }

    public class WriteoffOptions
    {
        private WriteoffOptions(IRemovalType removalType) => RemovalType = removalType;

        public IRemovalType RemovalType { get; }

        public static WriteoffOptions WithoutWriteoff(IRemovalType removalType) => new(removalType);
    }
}

namespace Resto.Front.Api.Extensions
{
    public static class OrderExtensions
    {
        public static IReadOnlyList<IOrderItem> GetOrderCookingItems(this IDeliveryOrder order) =>
            order.Items.Where(q => !q.Deleted).ToList();
    }
}

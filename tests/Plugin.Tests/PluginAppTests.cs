/*
 * Tests of the plug-in helpers, using Moq fakes of the host API. They cover the order mapping to
 * NewOrder, a JSON round trip of MasterDeliveryOrder through the Sdk helpers, and the cached
 * courier lookup.
 */
using System;
using Client.MasterDelivery.Enums;
using LazyCache;
using Moq;
using Newtonsoft.Json;
using Plugin.App.Extensions;
using Plugin.App.Models;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Xunit;

namespace Plugin.Tests;

public class PluginAppTests
{
    [Fact]
    public void ToMDOrderCarriesTheOrderAsPrepaidWithoutDeletedItems()
    {
        // Mock.Of with a LINQ spec builds nested fakes, so q.Client.Name and q.Address.Street set
        // properties of inner mocks. Members left out keep their defaults, so the first item's
        // Deleted is false.
        var order = Mock.Of<IDeliveryOrder>(q =>
            q.Number == 15 &&
            q.Client.Name == "Анна" &&
            q.Phone == "+79991112233" &&
            q.Address.Street == "Ленина" && q.Address.House == "1" && q.Address.Flat == "12" &&
            q.Comment == "Домофон не работает" &&
            q.ResultSum == 900m &&
            q.Items == new[]
            {
                Mock.Of<IOrderItem>(i => i.Product.Name == "Пицца" && i.Amount == 2m && i.ResultSum == 900m),
                Mock.Of<IOrderItem>(i => i.Product.Name == "Суп" && i.Deleted)
            });

        var result = order.ToMDOrder();

        Assert.Equal(15, result.Number);
        Assert.Equal("Анна", result.Customer.Name);
        Assert.Equal("+79991112233", result.Customer.Phone);
        // The address parts are joined as "street, house, flat".
        Assert.Equal("Ленина, 1, 12", result.Delivery.Address);
        Assert.Equal("Домофон не работает", result.Comment);
        Assert.Equal(900m, result.Sum);
        Assert.Equal(PaymentMethod.Prepaid, result.Delivery.PaymentMethod);
        // The second item is marked deleted and is filtered out, so exactly one item remains.
        var item = Assert.Single(result.Items);
        Assert.Equal(("Пицца", 2m, 900m), (item.Name, item.Amount, item.Sum));
    }

    [Fact]
    public void OrderInfoReadsBackFromItsJson()
    {
        var info = new MasterDeliveryOrder
        {
            MasterDeliveryId = "md-1",
            IikoDeliveryOrderId = Guid.NewGuid(),
            MasterDeliveryStatus = StatusOrder.OrderIsReady
        };

        // The object is written indented and read back with default settings; the Guid travels as
        // a string and the enum as a number.
        var read = info.ToJson(Formatting.Indented).GetObjectFromJson<MasterDeliveryOrder>();

        Assert.Equal(
            (info.MasterDeliveryId, info.IikoDeliveryOrderId, info.MasterDeliveryStatus),
            (read.MasterDeliveryId, read.IikoDeliveryOrderId, read.MasterDeliveryStatus));
    }

    [Fact]
    public void CourierIsTheFirstTheHostListsAskedOnce()
    {
        var first = Mock.Of<IUser>();
        var host = new Mock<IOperationService>();
        host.Setup(q => q.GetCouriers()).Returns(new[] { first, Mock.Of<IUser>() });
        var cache = new CachingService();

        // Both calls share one cache, so GetOrAdd runs the factory once. GetCouriers is therefore
        // called a single time, and both calls return the first user listed.
        Assert.Same(first, host.Object.GetCourier(cache));
        Assert.Same(first, host.Object.GetCourier(cache));
        host.Verify(q => q.GetCouriers(), Times.Once);
    }
}

/*
 * Runs the real MasterDeliveryClient against the in-memory MasterDeliveryServer on a free loopback
 * port. xUnit creates and disposes one class instance per test, so each test gets its own server.
 * One test walks an order through creation, server-side status moves and cancellation; the other
 * checks that unknown ids come back as null or false.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Client.MasterDelivery;
using Client.MasterDelivery.Enums;
using Client.MasterDelivery.Models.Order;
using MasterDelivery;
using Xunit;

namespace Plugin.Tests;

public class MasterDeliveryClientTests : IDisposable
{
    private readonly MasterDeliveryServer _server;
    private readonly MasterDeliveryClient _client;

    public MasterDeliveryClientTests()
    {
        // Port 0 makes the system pick a free port; the listener is stopped again so HttpListener
        // can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();

        _server = new(url);
        _client = new(new() { Server = url });
    }

    [Fact]
    public void OrderGoesFromCreationThroughStatusesToCancel()
    {
        var departmentId = Guid.NewGuid();
        _server.AddPlace(departmentId, "place-1");

        // GetPlaceId returns "place-1", registered just above. The server gives each new order the
        // status WaitingCookWorker, which the next asserts read back.
        var id = _client.CreateOrder(new NewOrder { PlaceId = _client.GetPlaceId(departmentId), Number = 15 });

        Assert.Equal("place-1", _server.Orders[id].PlaceId);
        Assert.Equal(StatusOrder.WaitingCookWorker, _client.CheckOrderStatus(id));

        _server.MoveOrder(id, StatusOrder.CourierOnWay, new() { CourierName = "Иван", PhoneNumber = "+79990000000" });
        Assert.Equal(StatusOrder.CourierOnWay, _client.CheckOrderStatus(id));
        Assert.Equal("Иван", _client.GetCourier(id).CourierName);
        Assert.Equal("+79990000000", _client.GetCourier(id).PhoneNumber);

        // No courier is passed here, so the server keeps the one set above; only the status and
        // the reason change.
        _server.MoveOrder(id, StatusOrder.PaymentError, cancelReason: "Оплата не прошла");
        Assert.Equal("Оплата не прошла", _client.GetOrder(id).CancelReason);

        // The server answers the cancel with the order, so the call returns true. The server sets
        // the status to CancelOrder and stores the comment as CancelReason, replacing the payment
        // reason.
        Assert.True(_client.CancelOrder(id, CancelCode.Unknown, "Гость отказался"));
        Assert.Equal(StatusOrder.CancelOrder, _client.CheckOrderStatus(id));
        Assert.Equal("Гость отказался", _client.GetOrder(id).CancelReason);
    }

    [Fact]
    public void UnknownDepartmentAndOrderAnswerNull()
    {
        // The server answers each unknown id with 404, which Send turns into null; CancelOrder
        // turns that null into false.
        Assert.Null(_client.GetPlaceId(Guid.NewGuid()));
        Assert.Null(_client.CheckOrderStatus("unknown"));
        Assert.Null(_client.GetOrder("unknown"));
        Assert.Null(_client.GetCourier("unknown"));
        Assert.False(_client.CancelOrder("unknown", CancelCode.Unknown, "Гость отказался"));
    }

    public void Dispose() => _server.Dispose();
}

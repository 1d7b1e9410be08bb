/*
 * Synchronous JSON-over-HTTP client for the delivery service. Every public method goes through
 * Send, which joins the configured server root and a route, serializes an optional body with
 * Newtonsoft.Json, and blocks until the HttpClient call ends. A 404 answer becomes null, and the
 * wrappers pass that null on. CheckOrderStatus and GetCourier reuse GetOrder, so each of them
 * costs one GET of the whole order. Any other non-success status throws from
 * EnsureSuccessStatusCode.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Client.MasterDelivery.Enums;
using Client.MasterDelivery.Interfaces;
using Client.MasterDelivery.Models;
using Client.MasterDelivery.Models.Order;
using Newtonsoft.Json;

namespace Client.MasterDelivery;

public class MasterDeliveryClient : IMasterDeliveryClient
{
    private readonly HttpClient _http = new();
    private readonly string _server;

    public MasterDeliveryClient(MasterDeliveryConfig configuration)
    {
        _server = (configuration ?? throw new ArgumentNullException(nameof(configuration))).Server?.TrimEnd('/');
    }

    public string GetPlaceId(Guid departmentId) => Send<string>(HttpMethod.Get, $"places/{departmentId}");

    public string CreateOrder(NewOrder order) => Send<ResponseOrderEntity>(HttpMethod.Post, "orders", order)?.Id;

    public StatusOrder? CheckOrderStatus(string id) => GetOrder(id)?.Status;

    public ResponseOrderEntity GetOrder(string id) => Send<ResponseOrderEntity>(HttpMethod.Get, $"orders/{id}");

    public CourierEntity GetCourier(string id) => GetOrder(id)?.Courier;

    /// <summary>
    /// The body is serialized as {"code":0,"comment":...}, because Newtonsoft writes enums as
    /// numbers by default. A 404 gives false, other failures throw, and any order in the reply
    /// gives true.
    /// </summary>
    public bool CancelOrder(string id, CancelCode code, string comment) =>
        Send<ResponseOrderEntity>(HttpMethod.Post, $"orders/{id}/cancel", new { code, comment }) is not null;

    /// <returns>Ответ службы; null, если служба не знает запрошенного.</returns>
    private T Send<T>(HttpMethod method, string route, object body = null) where T : class
    {
        using var request = new HttpRequestMessage(method, $"{_server}/{route}");
        if (body is not null)
        {
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        // GetAwaiter().GetResult() blocks the caller and rethrows the task's exception as it is,
        // not wrapped in an AggregateException.
        using var response = _http.SendAsync(request).GetAwaiter().GetResult();
        // This is checked before EnsureSuccessStatusCode, so an unknown id yields null instead of
        // an exception.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        // For GetPlaceId, T is string, so the service must answer with a quoted JSON string, not
        // bare text.
        return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
    }
}

// Stand-in of the Master Delivery service, which can't be had here: an HttpListener on a loopback URL,
// in memory, answering the calls of Client.MasterDelivery; tests move orders on as the service would.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Client.MasterDelivery.Enums;
using Client.MasterDelivery.Models;
using Client.MasterDelivery.Models.Order;
using Newtonsoft.Json;

namespace MasterDelivery;

public class MasterDeliveryServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly ConcurrentDictionary<string, string> _places = new();
    private readonly ConcurrentDictionary<string, ResponseOrderEntity> _states = new();

    /// <param name="url">Loopback prefix, such as http://127.0.0.1:5000/.</param>
    public MasterDeliveryServer(string url)
    {
        _listener.Prefixes.Add(url);
        _listener.Start();
        Task.Run(Listen);
    }

    /// <summary>The orders the service was sent, by their id.</summary>
    public ConcurrentDictionary<string, NewOrder> Orders { get; } = new();

    public void AddPlace(Guid departmentId, string placeId) => _places[departmentId.ToString()] = placeId;

    public void MoveOrder(string id, StatusOrder status, CourierEntity courier = null, string cancelReason = null)
    {
        var state = _states[id];
        state.Status = status;
        state.Courier = courier ?? state.Courier;
        state.CancelReason = cancelReason ?? state.CancelReason;
    }

    private async Task Listen()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            var path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            var id = path.Length > 1 ? path[1] : null;
            var body = new StreamReader(context.Request.InputStream).ReadToEnd();

            object answer = (context.Request.HttpMethod + " " + path[0] + (path.Length > 2 ? "/" + path[2] : "")) switch
            {
                "GET places" => _places.TryGetValue(id, out var place) ? place : null,
                "POST orders" => Create(JsonConvert.DeserializeObject<NewOrder>(body)),
                "GET orders" => _states.TryGetValue(id, out var state) ? state : null,
                "POST orders/cancel" => Cancel(id, JsonConvert.DeserializeAnonymousType(body, new { comment = "" }).comment),
                _ => null
            };

            context.Response.StatusCode = answer is null ? 404 : 200;
            if (answer is not null)
            {
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }

            context.Response.Close();
        }
    }

    private ResponseOrderEntity Create(NewOrder order)
    {
        var state = new ResponseOrderEntity { Id = Guid.NewGuid().ToString("N"), Status = StatusOrder.WaitingCookWorker };
        Orders[state.Id] = order;
        return _states[state.Id] = state;
    }

    private ResponseOrderEntity Cancel(string id, string comment)
    {
        if (!_states.ContainsKey(id))
        {
            return null;
        }

        MoveOrder(id, StatusOrder.CancelOrder, cancelReason: comment);
        return _states[id];
    }

    public void Dispose() => _listener.Close();
}

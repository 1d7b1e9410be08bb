/*
 * Checks BaseConfigurationService against a real temp file. Get must return the first Server
 * written, and a rewrite must reach a Changed subscriber within 20 seconds with every field
 * updated, including the list and the enum.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Client.MasterDelivery.Enums;
using Client.MasterDelivery.Models;
using Newtonsoft.Json;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Xunit;

namespace Plugin.Tests;

public class ConfigurationServiceTests
{
    [Fact]
    public async Task GetReadsTheFileAndChangedEmitsItsRewrite()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        File.WriteAllText(path, new MasterDeliveryConfig { Server = "http://first" }.ToJson(Formatting.None));
        using var service = new BaseConfigurationService<MasterDeliveryConfig>(path);

        Assert.Equal("http://first", service.Get().Server);

        // The subscription starts before the rewrite, since Changed reports only events raised
        // while someone is subscribed. FirstAsync ends it after one value, and the timeout turns a
        // lost event into a failure rather than a hang.
        var changed = service.Changed.FirstAsync().Timeout(TimeSpan.FromSeconds(20)).ToTask();
        File.WriteAllText(path, new MasterDeliveryConfig
        {
            Server = "http://second",
            PaymentTypes = new() { "Наличные" },
            SendOrderInStatus = SendOrderInStatus.LockPrinted
        }.ToJson(Formatting.None));

        var config = await changed;
        Assert.Equal("http://second", config.Server);
        Assert.Equal(new[] { "Наличные" }, config.PaymentTypes);
        Assert.Equal(SendOrderInStatus.LockPrinted, config.SendOrderInStatus);
        File.Delete(path);
    }
}

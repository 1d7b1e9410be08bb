/*
 * Host entry point. The constructor builds the Autofac container that the rest of the plug-in
 * resolves from, then forces creation of the worker classes marked with PrecreationAttribute. It
 * registers these: a Serilog file log, the host's operation and notification services and its
 * credentials, one LazyCache cache, a watcher-backed config service for MasterDelivery.json, the
 * config itself, and the delivery client. The log file and config file both sit beside the
 * assembly.
 */
using System.IO;
using System.Linq;
using Autofac;
using Client.MasterDelivery;
using Client.MasterDelivery.Interfaces;
using Client.MasterDelivery.Models;
using LazyCache;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App;

public class MasterDeliveryPlugin : IFrontPlugin
{
    private const string ConfigurationFile = "MasterDelivery.json";

    public MasterDeliveryPlugin()
    {
        var assembly = typeof(MasterDeliveryPlugin).Assembly;
        var directory = Path.GetDirectoryName(assembly.Location);
        var host = Resto.Front.Api.PluginContext.Operations;
        var builder = new ContainerBuilder();

        // Logs/MasterDelivery.log beside the assembly; the file sink adds the day to the file name
        // and starts a new file each day.
        builder.RegisterInstance<ILogger>(new LoggerConfiguration()
            .WriteTo.File(Path.Combine(directory, "Logs", "MasterDelivery.log"), rollingInterval: RollingInterval.Day)
            .CreateLogger());
        builder.RegisterInstance(host);
        builder.RegisterInstance(Resto.Front.Api.PluginContext.Notifications);
        // The credentials are fetched once at load, and every consumer shares them.
        builder.RegisterInstance(host.GetCredentials());
        builder.RegisterInstance<IAppCache>(new CachingService());
        builder.RegisterInstance(
            new BaseConfigurationService<MasterDeliveryConfig>(Path.Combine(directory, ConfigurationFile)));
        // This uses the default per-dependency lifetime, so each resolve re-reads the file and
        // sees the latest saved settings.
        builder.Register(c => c.Resolve<BaseConfigurationService<MasterDeliveryConfig>>().Get());
        // The client is also per dependency, so each resolve builds a new client from the config
        // as it is read at that moment.
        builder.RegisterType<MasterDeliveryClient>().As<IMasterDeliveryClient>();
        // Each concrete IWorker in this assembly is registered as itself and as IWorker, sharing
        // one instance.
        builder.RegisterAssemblyTypes(assembly).AssignableTo<IWorker>().AsSelf().As<IWorker>().SingleInstance();

        // Unqualified PluginContext is Plugin.App.PluginContext, because this class sits in
        // namespace Plugin.App; the host's context is written out in full above.
        PluginContext.Container = builder.Build();

        // Only classes carrying the attribute directly are resolved. Their single instances are
        // created now, at load. A marked class that is not registered makes Resolve throw.
        foreach (var worker in assembly.GetTypes().Where(q => q.IsDefined(typeof(PrecreationAttribute), false)))
        {
            PluginContext.Container.Resolve(worker);
        }
    }

    public void Dispose()
    {
        // Disposing the container also disposes the instances it owns, such as the config service
        // and its file watcher.
        PluginContext.Container?.Dispose();
    }
}

/*
 * Holds the plug-in's container, set by MasterDeliveryPlugin, and forwards to the host's operation
 * service.
 */
using Autofac;
using Resto.Front.Api;

namespace Plugin.App;

public static class PluginContext
{
    public static IContainer Container { get; set; }

    public static IOperationService Operations => Resto.Front.Api.PluginContext.Operations;
}

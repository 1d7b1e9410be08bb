/*
 * Marker interface: MasterDeliveryPlugin registers each implementing class in its assembly as a
 * singleton.
 */
namespace Plugin.Sdk.Interfaces;

public interface IWorker
{
}

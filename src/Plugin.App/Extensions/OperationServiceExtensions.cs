/*
 * Host lookups memoized in the LazyCache cache, keyed by method name. The first call takes the
 * first courier or cancel cause the host lists, and later calls get the cached object. An empty
 * list makes First throw.
 */
using System.Linq;
using LazyCache;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Security;

namespace Plugin.App.Extensions;

public static class OperationServiceExtensions
{
    public static IUser GetCourier(this IOperationService operationService, IAppCache cache) =>
        cache.GetOrAdd(nameof(GetCourier), () => operationService.GetCouriers().First());

    public static IDeliveryCancelCause GetCancelCause(this IOperationService operationService, IAppCache cache) =>
        cache.GetOrAdd(nameof(GetCancelCause), () => operationService.GetDeliveryCancelCauses().First());
}

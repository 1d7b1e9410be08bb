/*
 * Small helpers. DisposeWith adds an object to a CompositeDisposable and returns it, so creating
 * and registering fit in one expression. ToJson and GetObjectFromJson wrap Newtonsoft with its
 * default settings.
 */
using System;
using System.Reactive.Disposables;
using Newtonsoft.Json;

namespace Plugin.Sdk.Extensions;

public static class ObjectExtensions
{
    public static T DisposeWith<T>(this T disposable, CompositeDisposable composite) where T : IDisposable
    {
        composite.Add(disposable);
        return disposable;
    }

    public static string ToJson(this object value, Formatting formatting) =>
        JsonConvert.SerializeObject(value, formatting);

    public static T GetObjectFromJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json);
}

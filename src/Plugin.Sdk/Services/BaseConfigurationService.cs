/*
 * Reads a JSON settings file as T and reports rewrites of it. Get parses the file on every call
 * and returns a new default T when the file is missing or holds JSON null. Changed waits until the
 * watcher has been quiet for 500 ms, then emits one freshly read T, so the several events of one
 * save yield a single value. Each subscriber attaches its own handler.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using Plugin.Sdk.Extensions;

namespace Plugin.Sdk.Services;

public class BaseConfigurationService<T> : IDisposable where T : class, new()
{
    private readonly string _path;
    private readonly FileSystemWatcher _watcher;

    public BaseConfigurationService(string path)
    {
        _path = Path.GetFullPath(path ?? throw new ArgumentNullException(nameof(path)));
        // The watcher is filtered to this one file name in its folder and starts raising events
        // immediately; Dispose stops it.
        _watcher = new(Path.GetDirectoryName(_path), Path.GetFileName(_path)) { EnableRaisingEvents = true };

        Changed = Observable.FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(
                h => _watcher.Changed += h,
                h => _watcher.Changed -= h)
            .Synchronize()
            .Throttle(TimeSpan.FromMilliseconds(500))
            .Select(_ => Get());
    }

    public IObservable<T> Changed { get; }

    public T Get() => File.Exists(_path) ? File.ReadAllText(_path).GetObjectFromJson<T>() ?? new() : new();

    public void Dispose() => _watcher.Dispose();
}

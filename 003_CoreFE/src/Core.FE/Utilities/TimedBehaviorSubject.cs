/*
 * Wraps a BehaviorSubject so that each value, including the initial one, is stamped with the UTC
 * time it was pushed. Callers push plain T, while subscribers and Value receive Timestamped pairs.
 * The remaining members forward to the inner subject.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Subjects;

namespace Core.FE.Utilities;

public sealed class TimedBehaviorSubject<T> : ISubject<T, Timestamped<T>>, IDisposable
{
    private readonly BehaviorSubject<Timestamped<T>> _internal;

    public TimedBehaviorSubject(T initialValue)
    {
        _internal = new BehaviorSubject<Timestamped<T>>(new Timestamped<T>(initialValue, DateTimeOffset.UtcNow));
    }
        
    public bool HasObservers => _internal.HasObservers;

    public bool IsDisposed => _internal.IsDisposed;

    public Timestamped<T> Value => _internal.Value;

    ~TimedBehaviorSubject()
    {
        Dispose(false);
    }
        
    public bool TryGetValue([MaybeNullWhen(false)] out Timestamped<T> value) => _internal.TryGetValue(out value);

    private void ReleaseUnmanagedResources()
    {
    }

// ReSharper disable once FlagArgument
    private void Dispose(bool disposing)
    {
        ReleaseUnmanagedResources();
        if (disposing)
        {
            _internal.Dispose();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public IDisposable Subscribe(IObserver<Timestamped<T>> observer)
    {
        return _internal.Subscribe(observer);
    }

    public void OnCompleted()
    {
        _internal.OnCompleted();
    }

    public void OnError(Exception error)
    {
        _internal.OnError(error);
    }

    /// <summary>
    /// The time is taken at each push, so pushing the same value twice gives two different stamps,
    /// and a late subscriber sees when the current value arrived.
    /// </summary>
    public void OnNext(T value)
    {
        _internal.OnNext(new Timestamped<T>(value, DateTimeOffset.UtcNow));
    }
}

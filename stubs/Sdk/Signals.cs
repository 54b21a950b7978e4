// Stand-in for the maker's EvraNix.Signals package (served by no registry): the members this product calls.
namespace EvraNix.Signals;

public interface ISignal<T>
{
    bool HasValue { get; }
    T Value { get; }

    /// <summary>Writes a value; a no-op when it equals the current one.</summary>
    void Set(T value);

    /// <summary>Calls <paramref name="observer"/> with every later change, until disposed.</summary>
    IDisposable Subscribe(Action<Sample<T>> observer);
}

public readonly record struct Sample<T>(T Value);

/// <summary>
/// A signal owned by a driver: <paramref name="written"/> learns of every <see cref="Set"/>, while
/// <see cref="Publish"/> stores a read-back that is not taken for a write.
/// </summary>
public sealed class Signal<T>(Action<T>? written = null) : ISignal<T>
{
    private readonly Lock _gate = new();
    private readonly List<Action<Sample<T>>> _observers = [];
    private T _value = default!;

    public bool HasValue { get; private set; }
    public T Value { get { lock (_gate) return _value; } }

    public void Set(T value) => Store(value, written);
    public void Publish(T value) => Store(value, null);

    private void Store(T value, Action<T>? written)
    {
        Action<Sample<T>>[] observers;
        lock (_gate)
        {
            if (HasValue && EqualityComparer<T>.Default.Equals(_value, value)) return;
            _value = value;
            HasValue = true;
            observers = [.. _observers];
        }
        written?.Invoke(value);
        foreach (var observer in observers) observer(new Sample<T>(value));
    }

    public IDisposable Subscribe(Action<Sample<T>> observer)
    {
        lock (_gate) _observers.Add(observer);
        return new Subscription(() => { lock (_gate) _observers.Remove(observer); });
    }

    private sealed class Subscription(Action dispose) : IDisposable
    {
        public void Dispose() => dispose();
    }
}

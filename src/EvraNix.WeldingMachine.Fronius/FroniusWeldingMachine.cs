using EvraNix.Drawing;
using EvraNix.Signals;
using RocketWelder.SDK.Abstractions;
using RocketWelder.SDK.Devices.Welding;

namespace EvraNix.WeldingMachine.Fronius;

/// <summary>
/// What the Fronius drivers share: a background cycle that writes the queued setpoints, then the control
/// word, then reads the welder's inputs into the signals, until disposed. A welder that does not answer
/// is offline.
/// </summary>
public abstract class FroniusWeldingMachine : IWeldingMachine, IDisposable
{
    private readonly IFroniusBus _bus;
    private readonly Lock _busGate = new();
    private readonly Dictionary<int, int> _writes = new();   // guarded by _busGate
    private readonly CancellationTokenSource _stop = new();

    protected FroniusWeldingMachine(DeviceId id, IFroniusBus bus, TimeSpan? pollInterval)
    {
        Id = id;
        _bus = bus ?? throw new ArgumentNullException(nameof(bus));
        PollInterval = pollInterval ?? TimeSpan.FromMilliseconds(50);
    }

    public DeviceId Id { get; }
    public TimeSpan PollInterval { get; }
    public bool IsOnline { get; private set; }
    protected bool IsDisposed => _stop.IsCancellationRequested;

    public Signal<Amps<float>> CurrentSignal { get; } = new();
    public Signal<Volts<float>> WeldingVoltageSignal { get; } = new();
    public Signal<Speed<float>> WireFeedSpeedSignal { get; } = new();
    public Signal<bool> ProcessActiveSignal { get; } = new();
    public Signal<bool> WeldingStartSignal { get; } = new();

    public bool WeldingStart
    {
        get => On(WeldingStartSignal);
        set => WeldingStartSignal.Set(value);
    }

    ISignal<Amps<float>> IWeldingMachine.CurrentSignal => CurrentSignal;
    ISignal<Volts<float>> IWeldingMachine.WeldingVoltageSignal => WeldingVoltageSignal;
    ISignal<Speed<float>> IWeldingMachine.WireFeedSpeedSignal => WireFeedSpeedSignal;
    ISignal<bool>? IWeldingMachine.ProcessActiveSignal => ProcessActiveSignal;
    ISignal<bool> IWeldingMachine.WeldingStartSignal => WeldingStartSignal;
    ISignal<bool>? IWeldingMachine.GasSignal => GasOutput;

    /// <summary>The gas valve output, null where the welder has none.</summary>
    protected virtual ISignal<bool>? GasOutput => null;

    /// <summary>Starts the background cycle; the last line of a driver's constructor.</summary>
    protected void Start() => _ = Task.Run(PollAsync);

    private async Task PollAsync()
    {
        using var timer = new PeriodicTimer(PollInterval);
        try
        {
            do
            {
                lock (_busGate)
                {
                    try
                    {
                        foreach (var (address, value) in _writes.ToArray())
                        {
                            Write(address, value);
                            _writes.Remove(address);
                        }
                        Exchange();
                        IsOnline = true;
                    }
                    catch (NoAnswerException)
                    {
                        IsOnline = false;
                    }
                }
                AfterExchange();
            }
            while (await timer.WaitForNextTickAsync(_stop.Token).ConfigureAwait(false));
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>One cycle after the queued writes: the control word, then the reads. Has the bus to itself.</summary>
    protected abstract void Exchange();

    /// <summary>Runs after each cycle, outside the bus.</summary>
    protected virtual void AfterExchange() { }

    /// <summary>Queues a write for the next cycle; a later one to the same address replaces it.</summary>
    protected void Queue(int address, int value)
    {
        lock (_busGate) _writes[address] = value;
    }

    /// <returns>The value, or null when the welder refused the read.</returns>
    protected int? Read(int address) => _bus.Read(address, out var value) switch
    {
        BusStatus.Ok => value,
        BusStatus.Refused => null,
        _ => throw new NoAnswerException(),
    };

    /// <summary>A read outside the cycle, for a driver's own sequences.</summary>
    protected int? ReadNow(int address)
    {
        lock (_busGate) return Read(address);
    }

    protected void Input<T>(Signal<T> signal, int address, Func<int, T> convert)
    {
        if (Read(address) is int raw) signal.Publish(convert(raw));
    }

    /// <summary>A write the welder refuses is dropped: its read-back shows what the welder kept.</summary>
    protected void Write(int address, int value)
    {
        if (_bus.Write(address, value) == BusStatus.NoAnswer) throw new NoAnswerException();
    }

    protected static bool On(ISignal<bool>? signal) => signal is { HasValue: true, Value: true };

    protected static int Tenths(float value) => (int)MathF.Round(value * 10f);

    protected static int Bits(params bool[] bits) =>
        bits.Select((on, bit) => on ? 1 << bit : 0).Sum();

    /// <summary>Stops the background cycle.</summary>
    public void Dispose() => _stop.Cancel();

    /// <summary>The welder did not answer an exchange.</summary>
    protected sealed class NoAnswerException : Exception;
}

// Stand-in for a Fronius welder (a device, not rebuilt here): what the three stand-in welders share on the
// driver's bus. It runs its own cycle and applies what was written on its next one.
namespace EvraNix.WeldingMachine.Fronius.StandIns;

public abstract class StandInWelder : IFroniusBus, IDisposable
{
    private readonly Dictionary<int, int> _received = new();
    private readonly List<(int Address, int Value)> _written = [];
    private Timer? _timer;

    protected Lock Gate { get; } = new();

    /// <summary>The input image: what a read returns. An address it lacks is refused.</summary>
    protected Dictionary<int, int> Image { get; } = new();

    protected TimeSpan CyclePeriod { get; } = TimeSpan.FromMilliseconds(50);

    /// <summary>False: the welder does not answer (powered off, cable pulled).</summary>
    public bool Answering { get; set; } = true;

    /// <summary>The last value written to an address; null when none was.</summary>
    public int? Received(int address)
    {
        lock (Gate) return _received.TryGetValue(address, out var value) ? value : null;
    }

    public BusStatus Read(int address, out int value)
    {
        value = 0;
        if (!Answering) return BusStatus.NoAnswer;
        lock (Gate) return Image.TryGetValue(address, out value) ? BusStatus.Ok : BusStatus.Refused;
    }

    public BusStatus Write(int address, int value)
    {
        if (!Answering) return BusStatus.NoAnswer;
        lock (Gate)
        {
            _received[address] = value;
            _written.Add((address, value));
            Written(address, value);
        }
        return BusStatus.Ok;
    }

    /// <summary>Called on every write, for what the welder latches at once.</summary>
    protected virtual void Written(int address, int value) { }

    /// <summary>One cycle: applies the writes since the last one and refreshes <see cref="Image"/>.</summary>
    protected abstract void Cycle(IReadOnlyList<(int Address, int Value)> written);

    /// <summary>Runs the first cycle and starts the clock; the last line of a stand-in's constructor.</summary>
    protected void Start()
    {
        Tick();
        _timer = new Timer(_ => Tick(), null, CyclePeriod, CyclePeriod);
    }

    private void Tick()
    {
        lock (Gate)
        {
            var written = _written.ToArray();
            _written.Clear();
            Cycle(written);
        }
    }

    protected bool ControlBit(int address, int bit) => (_received.GetValueOrDefault(address) >> bit & 1) != 0;

    public void Dispose() => _timer?.Dispose();
}

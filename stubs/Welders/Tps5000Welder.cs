// Stand-in for a Fronius TPS5000 welder (a device, not rebuilt here). It has no gateway licence: it
// refuses every E-range read, and nothing grants one.
using RocketWelder.SDK.Devices.Welding;
using T = EvraNix.WeldingMachine.Fronius.FroniusWeldingMachine_TPS5000;

namespace EvraNix.WeldingMachine.Fronius.StandIns;

public sealed class Tps5000Welder : StandInWelder
{
    public const int MaxJob = 149;

    /// <summary>The job memory: power correction x10 %, arc length correction x10 %, dynamics x10 %.</summary>
    private static readonly Dictionary<int, (int Power, int ArcLength, int Dynamics, bool Experimental)> Memory = new()
    {
        [1] = (400, 0, 0, false), [2] = (450, -10, 50, false), [3] = (520, 15, 0, false), [4] = (600, 5, -100, false),
        [5] = (350, -20, 0, true), [7] = (480, 0, 20, false), [12] = (550, 10, 0, false), [23] = (300, 0, 0, false),
        [101] = (650, -5, 0, false),
    };

    private WeldingMode _mode = WeldingMode.Synergic;
    private int _gunMode, _job = 1, _program = 5, _power = 400, _arcLength, _wireFeed = 8000, _voltage = 220, _dynamics;

    public Tps5000Welder() => Start();

    protected override void Cycle(IReadOnlyList<(int Address, int Value)> written)
    {
        foreach (var (address, value) in written)
        {
            switch (address)
            {
                case T.ModeRegister: _mode = (WeldingMode)value; break;
                case T.GunModeRegister: _gunMode = value; break;
                case T.JobRegister when value is >= 0 and <= MaxJob: Load(value); break;
                case T.ProgramRegister: _program = value; break;
                case T.PowerOrWireFeed when _mode == WeldingMode.Standard: _wireFeed = value; break;
                case T.PowerOrWireFeed: _power = value; break;
                case T.ArcLengthOrVoltage when _mode == WeldingMode.Standard: _voltage = value; break;
                case T.ArcLengthOrVoltage: _arcLength = value; break;
                case T.DynamicsRegister: _dynamics = value; break;
            }
        }
        var standard = _mode == WeldingMode.Standard;
        var arc = ControlBit(T.ControlWord, 0) && ControlBit(T.ControlWord, 1) && _mode != WeldingMode.None;
        var inching = ControlBit(T.ControlWord, 4) || ControlBit(T.ControlWord, 5);
        var wire = standard ? _wireFeed : 2000 + _power * 15;
        var current = 400 + wire / 5;
        var voltage = standard ? _voltage : 140 + current / 20 + _arcLength / 10;
        var slot = Memory.TryGetValue(_job, out var stored) ? 1 | (stored.Experimental ? 2 : 0) : 0;
        Image[T.ModeRegister] = (int)_mode;
        Image[T.GunModeRegister] = _gunMode;
        Image[T.JobRegister] = _job;
        Image[T.ProgramRegister] = _program;
        Image[T.PowerOrWireFeed] = standard ? _wireFeed : _power;
        Image[T.ArcLengthOrVoltage] = standard ? _voltage : _arcLength;
        Image[T.DynamicsRegister] = _dynamics;
        Image[T.StatusWord] = arc ? 1 : 0;
        Image[T.MaxJobRegister] = MaxJob;
        Image[T.TargetCurrentRegister] = current;
        Image[T.JobSlotRegister] = slot;
        Image[T.JobWireFeedRegister] = wire;
        Image[T.WireFeedActual] = arc ? wire : inching ? 5000 : 0;
        Image[T.CurrentActual] = arc ? current : 0;
        Image[T.VoltageActual] = arc ? voltage : 0;
    }

    /// <summary>A job selection loads a stored job's values; an empty slot leaves them.</summary>
    private void Load(int job)
    {
        _job = job;
        if (Memory.TryGetValue(job, out var stored))
            (_power, _arcLength, _dynamics) = (stored.Power, stored.ArcLength, stored.Dynamics);
    }
}

using EvraNix.Drawing;
using EvraNix.Signals;
using RocketWelder.SDK.Abstractions;
using RocketWelder.SDK.Devices.Welding;

namespace EvraNix.WeldingMachine.Fronius;

/// <summary>The operator setpoints whose sync state a TPS5000 panel shows.</summary>
public enum FroniusSetpointId
{
    Mode, GunMode, JobNumber, SynergyProcess, PowerCorrection, ArcLengthCorrection, Dynamics, WireFeedSpeed, WeldingVoltage,
}

/// <summary>The welder's setpoint range, read from its E-range (gateway licence required).</summary>
public sealed record FroniusTps5000Limits(float MinFeederMmMin, float MaxFeederMmMin, float MinVoltageV, float MaxVoltageV);

/// <summary>
/// Fronius TPS5000 on its robot interface. An operator write is syncing until the welder's read-back
/// matches it (a read-back never overwrites a syncing value); one the welder does not take within
/// <see cref="SyncCycles"/> cycles gives way to the read-back.
/// </summary>
public sealed partial class FroniusWeldingMachine_TPS5000 : FroniusWeldingMachine
{
    // Outputs; reading one returns the value the welder applied.
    public const int ControlWord = 0xF001;          // b0 welding start, b1 robot ready, b2 gas test, b4/b5 wire inch fwd/back
    public const int ModeRegister = 0xF002;         // WeldingMode
    public const int GunModeRegister = 0xF003;      // 0-3
    public const int JobRegister = 0xF008;
    public const int ProgramRegister = 0xF009;      // synergy program
    public const int PowerOrWireFeed = 0xF00B;      // power correction x10 (Job, Synergic) / wire feed mm/min (Standard)
    public const int ArcLengthOrVoltage = 0xF00C;   // arc length correction x10 / welding voltage x10 V (Standard)
    public const int DynamicsRegister = 0xF00D;     // x10
    // Inputs.
    public const int StatusWord = 0xF100;           // b0 arc on
    public const int MaxJobRegister = 0xF10A;
    public const int TargetCurrentRegister = 0xF10B; // x10 A
    public const int JobSlotRegister = 0xF10C;      // active job's slot: b0 holds a job, b1 experimental
    public const int JobWireFeedRegister = 0xF10E;  // wire feed the active values command, mm/min
    public const int WireFeedActual = 0xF110;       // mm/min
    public const int CurrentActual = 0xF111;        // x10 A
    public const int VoltageActual = 0xF112;        // x10 V
    // E-range: min / max feeder mm/min, min / max voltage x10 V; the active job's sheet thickness x10 mm.
    public const int ERangeLimits = 0xE000;
    public const int SheetThicknessRegister = 0xE010;

    public const int SyncCycles = 40;

    private readonly Lock _gate = new();
    private readonly Dictionary<FroniusSetpointId, Pending> _pending = new();   // guarded by _gate

    public FroniusWeldingMachine_TPS5000(DeviceId id, IFroniusBus bus, TimeSpan? pollInterval = null)
        : base(id, bus, pollInterval)
    {
        ModeSignal = new(v => Command(FroniusSetpointId.Mode, ModeRegister, (int)v));
        GunModeSignal = new(v => Command(FroniusSetpointId.GunMode, GunModeRegister, v));
        JobNumberSignal = new(v => OnJobWritten(v));
        SynergyProcess = new(v => Command(FroniusSetpointId.SynergyProcess, ProgramRegister, v));
        PowerCorrection = new(v => Command(FroniusSetpointId.PowerCorrection, PowerOrWireFeed, Tenths(v)));
        WireFeedSpeedSetpoint = new(v => Command(FroniusSetpointId.WireFeedSpeed, PowerOrWireFeed, (int)MathF.Round((float)v)));
        ArcLengthCorrection = new(v => Command(FroniusSetpointId.ArcLengthCorrection, ArcLengthOrVoltage, Tenths(v)));
        WeldingVoltageSetpoint = new(v => Command(FroniusSetpointId.WeldingVoltage, ArcLengthOrVoltage, Tenths((float)v)));
        Dynamics = new(v => Command(FroniusSetpointId.Dynamics, DynamicsRegister, Tenths(v)));
        Start();
    }

    /// <summary>The welding-mode command; <see cref="ConfirmedMode"/> is the welder's read-back.</summary>
    public Signal<WeldingMode> ModeSignal { get; }
    public WeldingMode ConfirmedMode { get; private set; }
    public Signal<int> GunModeSignal { get; }
    public Signal<int> JobNumberSignal { get; }
    public Signal<int> SynergyProcess { get; }
    public Signal<float> PowerCorrection { get; }
    public Signal<Speed<float>> WireFeedSpeedSetpoint { get; }
    public Signal<float> ArcLengthCorrection { get; }
    public Signal<Volts<float>> WeldingVoltageSetpoint { get; }
    public Signal<float> Dynamics { get; }
    public Signal<Amps<float>> TargetCurrentSignal { get; } = new();
    public Signal<bool> RobotReadySignal { get; } = new();
    public Signal<bool> GasSignal { get; } = new();
    public Signal<bool> WireForwardSignal { get; } = new();
    public Signal<bool> WireBackwardSignal { get; } = new();

    protected override ISignal<bool>? GasOutput => GasSignal;

    /// <summary>True once the welder refused the E-range read (gateway licence required).</summary>
    public bool ERangeRefused { get; private set; }

    /// <summary>From the E-range; null until read, and while it is refused.</summary>
    public FroniusTps5000Limits? Limits { get; private set; }

    /// <summary>The highest job number, as the welder reports it.</summary>
    public int MaxSelectableJob { get; private set; }

    private int? _confirmedJob;   // the job the welder last reported active

    public bool IsSyncing(FroniusSetpointId id)
    {
        lock (_gate) return _pending.ContainsKey(id);
    }

    public void WireInchForward()
    {
        WireBackwardSignal.Set(false);
        WireForwardSignal.Set(true);
    }

    public void WireInchBackward()
    {
        WireForwardSignal.Set(false);
        WireBackwardSignal.Set(true);
    }

    public void WireInchStop()
    {
        WireForwardSignal.Set(false);
        WireBackwardSignal.Set(false);
    }

    private void Command(FroniusSetpointId id, int address, int raw)
    {
        lock (_gate) _pending[id] = new Pending(raw);
        Queue(address, raw);
    }

    protected override void Exchange()
    {
        Write(ControlWord, Bits(On(WeldingStartSignal), On(RobotReadySignal), On(GasSignal), false,
            On(WireForwardSignal), On(WireBackwardSignal)));
        Input(ProcessActiveSignal, StatusWord, r => (r & 1) != 0);
        MaxSelectableJob = Read(MaxJobRegister) ?? MaxSelectableJob;
        var mode = Read(ModeRegister);
        ConfirmedMode = (WeldingMode)(mode ?? 0);
        Sync(FroniusSetpointId.Mode, mode, r => ModeSignal.Publish((WeldingMode)r));
        Sync(FroniusSetpointId.GunMode, Read(GunModeRegister), GunModeSignal.Publish);
        var job = _confirmedJob = Read(JobRegister);
        Sync(FroniusSetpointId.JobNumber, job, JobNumberSignal.Publish);
        Sync(FroniusSetpointId.SynergyProcess, Read(ProgramRegister), SynergyProcess.Publish);
        if (ConfirmedMode == WeldingMode.Standard)
        {
            Sync(FroniusSetpointId.WireFeedSpeed, Read(PowerOrWireFeed), r => WireFeedSpeedSetpoint.Publish(Speed<float>.From(r)));
            Sync(FroniusSetpointId.WeldingVoltage, Read(ArcLengthOrVoltage), r => WeldingVoltageSetpoint.Publish(Volts<float>.From(r / 10f)));
        }
        else
        {
            Sync(FroniusSetpointId.PowerCorrection, Read(PowerOrWireFeed), r => PowerCorrection.Publish(r / 10f));
            Sync(FroniusSetpointId.ArcLengthCorrection, Read(ArcLengthOrVoltage), r => ArcLengthCorrection.Publish(r / 10f));
        }
        Sync(FroniusSetpointId.Dynamics, Read(DynamicsRegister), r => Dynamics.Publish(r / 10f));
        Input(TargetCurrentSignal, TargetCurrentRegister, r => Amps<float>.From(r / 10f));
        Input(CurrentSignal, CurrentActual, r => Amps<float>.From(r / 10f));
        Input(WeldingVoltageSignal, VoltageActual, r => Volts<float>.From(r / 10f));
        Input(WireFeedSpeedSignal, WireFeedActual, r => Speed<float>.From(r));
        if (!ERangeRefused && Limits is null)
            ReadLimits();
    }

    private void ReadLimits()
    {
        var range = Enumerable.Range(ERangeLimits, 4).Select(Read).ToArray();
        if (range.Any(r => r is null))
            ERangeRefused = true;
        else
            Limits = new FroniusTps5000Limits(range[0]!.Value, range[1]!.Value, range[2]!.Value / 10f, range[3]!.Value / 10f);
    }

    /// <summary>Publishes a read-back unless a write of another value is still syncing.</summary>
    private void Sync(FroniusSetpointId id, int? raw, Action<int> publish)
    {
        if (raw is not int value) return;
        lock (_gate)
        {
            if (_pending.TryGetValue(id, out var pending))
            {
                if (pending.Raw != value && ++pending.Misses < SyncCycles) return;
                _pending.Remove(id);
            }
        }
        publish(value);
    }

    private sealed class Pending(int raw)
    {
        public int Raw { get; } = raw;
        public int Misses { get; set; }
    }
}

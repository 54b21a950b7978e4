/*
 * Drives an iWave through its Standard Image registers on the shared background cycle. Setpoint
 * and working-mode signals queue register writes through their callbacks. Each Exchange builds the
 * control word from the start, gas and wire signals plus latched switch and pulse bits, writes it,
 * and clears the pulses it carried. It then spreads the status word over sixteen flag signals and
 * reads the numbered status and actual-value registers. The switch and pulse bits are shared
 * between callers and the cycle under _gate.
 */
using EvraNix.Drawing;
using EvraNix.Signals;
using RocketWelder.SDK.Abstractions;
using RocketWelder.SDK.Devices.Welding;
using R = EvraNix.WeldingMachine.Fronius.FroniusIWaveRegisterMap;

namespace EvraNix.WeldingMachine.Fronius;

/// <summary>
/// Fronius iWave on its Standard Image. Setpoints and the working mode are commanded only (the image
/// has no read-back of them); Error quit and Torch blow out are one-cycle pulses.
/// </summary>
public sealed class FroniusIWaveWeldingMachine : FroniusWeldingMachine
{
    /// <summary>
    /// Guards only _latched and _pulses. Exchange takes it while already holding the base's bus
    /// lock, but not across the bus write, so the switch setters never wait on a bus exchange.
    /// </summary>
    private readonly Lock _gate = new();
    /// <summary>
    /// Indexed by status-word bit, so its order must match the bit constants in the register map.
    /// </summary>
    private readonly Signal<bool>[] _flags;
    /// <summary>
    /// Holds control-word bits 2, 3, 6, 7 and 8: Error quit, Torch blow out, Touch sensing, Teach
    /// mode and Welding simulation.
    /// </summary>
    private int _latched;   // control bits without a signal (switches and pulses); guarded by _gate
    /// <summary>
    /// Marks which latched bits are pulses, to be cleared after the next written control word.
    /// </summary>
    private int _pulses;    // guarded by _gate

    public FroniusIWaveWeldingMachine(DeviceId id, IFroniusBus bus, TimeSpan? pollInterval = null)
        : base(id, bus, pollInterval)
    {
        // ModeSignal is published from the command itself, not from anything the welder reports.
        WorkingModeSignal = new(v =>
        {
            Queue(R.WorkingModeRegister, (int)v);
            ModeSignal.Publish(ModeOf(v));
        });
        JobNumberSignal = new(v => Queue(R.JobNumber, v));
        // Rounded to whole units, so 8500.4 goes as 8500.
        WireFeedSpeedSetpointSignal = new(v => Queue(R.WireFeedSetpoint, (int)MathF.Round((float)v)));
        PowerCorrectionSignal = new(v => Queue(R.PowerCorrection, Tenths(v)));
        ArcLengthCorrectionSignal = new(v => Queue(R.ArcLengthCorrection, Tenths(v)));
        // Volts go as tenths, so 24.3 V goes as 243.
        WeldingVoltageSetpointSignal = new(v => Queue(R.VoltageSetpoint, Tenths((float)v)));
        PulseDynamicCorrectionSignal = new(v => Queue(R.PulseDynamicCorrection, Tenths(v)));
        DynamicSignal = new(v => Queue(R.Dynamic, Tenths(v)));
        WeldingSpeedSignal = new(v => Queue(R.WeldingSpeed, (int)MathF.Round((float)v)));
        ProcesslineSelectionSignal = new(v => Queue(R.ProcesslineSelection, v));
        TwinModeSignal = new(v => Queue(R.TwinMode, v));
        SeamNumberSignal = new(v => Queue(R.SeamNumber, v));
        // Assigned before Start because Exchange walks this array on the background cycle; a cycle
        // run before the assignment would find it null.
        _flags =
        [
            HeartbeatSignal, PowerSourceReadySignal, WarningSignal, ProcessActiveSignal, CurrentFlowSignal, ArcStableSignal,
            MainCurrentSignal, TouchSignalSignal, CollisionboxActiveSignal, RobotMotionReleaseSignal, WireStickWorkpieceSignal,
            CharacteristicValidSignal, CommandValueOutOfRangeSignal, CorrectionOutOfRangeSignal, LimitSignalSignal,
            SystemNotReadySignal,
        ];
        Start();
    }

    // Commands.
    public Signal<FroniusIWaveWorkingMode> WorkingModeSignal { get; }
    /// <summary>Follows the commanded working mode.</summary>
    public Signal<WeldingMode> ModeSignal { get; } = new();
    public Signal<int> JobNumberSignal { get; }
    public Signal<Speed<float>> WireFeedSpeedSetpointSignal { get; }
    public Signal<float> PowerCorrectionSignal { get; }
    public Signal<float> ArcLengthCorrectionSignal { get; }
    public Signal<Volts<float>> WeldingVoltageSetpointSignal { get; }
    public Signal<float> PulseDynamicCorrectionSignal { get; }
    public Signal<float> DynamicSignal { get; }
    public Signal<Speed<float>> WeldingSpeedSignal { get; }
    public Signal<int> ProcesslineSelectionSignal { get; }
    public Signal<int> TwinModeSignal { get; }
    public Signal<int> SeamNumberSignal { get; }
    public Signal<bool> GasSignal { get; } = new();
    public Signal<bool> WireForwardSignal { get; } = new();
    public Signal<bool> WireBackwardSignal { get; } = new();

    // Status flags, in the status word's bit order.
    public Signal<bool> HeartbeatSignal { get; } = new();
    public Signal<bool> PowerSourceReadySignal { get; } = new();
    public Signal<bool> WarningSignal { get; } = new();
    public Signal<bool> CurrentFlowSignal { get; } = new();
    public Signal<bool> ArcStableSignal { get; } = new();
    public Signal<bool> MainCurrentSignal { get; } = new();
    public Signal<bool> TouchSignalSignal { get; } = new();
    public Signal<bool> CollisionboxActiveSignal { get; } = new();
    public Signal<bool> RobotMotionReleaseSignal { get; } = new();
    public Signal<bool> WireStickWorkpieceSignal { get; } = new();
    public Signal<bool> CharacteristicValidSignal { get; } = new();
    public Signal<bool> CommandValueOutOfRangeSignal { get; } = new();
    public Signal<bool> CorrectionOutOfRangeSignal { get; } = new();
    public Signal<bool> LimitSignalSignal { get; } = new();
    public Signal<bool> SystemNotReadySignal { get; } = new();

    // Decoded status and actual values.
    public Signal<int> ErrorNumberSignal { get; } = new();
    public Signal<int> WarningNumberSignal { get; } = new();
    public Signal<int> FunctionStatusSignal { get; } = new();
    public Signal<int> SafetyStatusSignal { get; } = new();
    public Signal<int> ProcessSignal { get; } = new();
    public Signal<int> ActiveProcesslineSignal { get; } = new();
    public Signal<Amps<float>> MotorCurrentM1Signal { get; } = new();
    public Signal<Amps<float>> MotorCurrentM2Signal { get; } = new();
    public Signal<Amps<float>> MotorCurrentM3Signal { get; } = new();
    public Signal<float> ResistanceSignal { get; } = new();
    public Signal<float> WirePositionSignal { get; } = new();
    public Signal<int> WireBufferLevelSignal { get; } = new();
    public Signal<Volts<float>> ActualAvcVoltageSignal { get; } = new();

    protected override ISignal<bool>? GasOutput => GasSignal;

    public FroniusIWaveWorkingMode WorkingMode
    {
        get => WorkingModeSignal.Value;
        set => WorkingModeSignal.Set(value);
    }

    public bool Gas
    {
        get => On(GasSignal);
        set => GasSignal.Set(value);
    }

    public bool WireForward
    {
        get => On(WireForwardSignal);
        set => WireForwardSignal.Set(value);
    }

    public bool WireBackward
    {
        get => On(WireBackwardSignal);
        set => WireBackwardSignal.Set(value);
    }

    public bool TouchSensing
    {
        // These three switches live in _latched rather than in a signal, so they read false until
        // set.
        get => Latched(R.TouchSensingBit);
        set => Latch(R.TouchSensingBit, value);
    }

    public bool TeachMode
    {
        get => Latched(R.TeachModeBit);
        set => Latch(R.TeachModeBit, value);
    }

    public bool WeldingSimulation
    {
        get => Latched(R.WeldingSimulationBit);
        set => Latch(R.WeldingSimulationBit, value);
    }

    /// <summary>
    /// Each call sets the bit for the next written control word only, so calling twice before that
    /// cycle still gives one pulse.
    /// </summary>
    public void PulseErrorQuit() => Pulse(R.ErrorQuitBit);
    public void PulseTorchBlowOut() => Pulse(R.TorchBlowOutBit);

    /// <summary>
    /// Idle, InternalParameterSelection, StopCoolantPump and RlMeasurement all map to None.
    /// </summary>
    private static WeldingMode ModeOf(FroniusIWaveWorkingMode mode) => mode switch
    {
        FroniusIWaveWorkingMode.Job => WeldingMode.Job,
        FroniusIWaveWorkingMode.TwoStepCharacteristic or FroniusIWaveWorkingMode.SpecialTwoStepCharacteristics => WeldingMode.Synergic,
        FroniusIWaveWorkingMode.MigStandardManualTwoStep => WeldingMode.Standard,
        _ => WeldingMode.None,
    };

    private bool Latched(int bit)
    {
        lock (_gate) return (_latched >> bit & 1) != 0;
    }

    /// <summary>
    /// Sets or clears one bit; for example, Latch(7, true) on 0 gives 0x80.
    /// </summary>
    private void Latch(int bit, bool on)
    {
        lock (_gate) _latched = on ? _latched | 1 << bit : _latched & ~(1 << bit);
    }

    private void Pulse(int bit)
    {
        lock (_gate)
        {
            // Both masks are set, so the pulse shows in the control word and is then cleared after
            // it.
            _latched |= 1 << bit;
            _pulses |= 1 << bit;
        }
    }

    protected override void Exchange()
    {
        int control, pulses;
        // The pulses are captured together with the control word, so the later clear removes only
        // what this write carried.
        lock (_gate)
        {
            pulses = _pulses;
            // Bits places its arguments at bits 0 to 5: start, gas, two false slots whose Error
            // quit and Torch blow out come from _latched, then wire forward and backward.
            control = _latched | Bits(On(WeldingStartSignal), On(GasSignal), false, false,
                On(WireForwardSignal), On(WireBackwardSignal));
        }
        // If the welder does not answer, Write throws before the clear below, so a pending pulse
        // is written again on the next cycle.
        Write(R.ControlWord, control);
        lock (_gate)
        {
            // A pulse for another bit requested after the capture survives to the next cycle; one
            // for a bit already captured merges into this pulse.
            _latched &= ~pulses;   // a pulse lasts the one cycle that wrote it
            _pulses &= ~pulses;
        }
        // A refused read is taken as 0, which publishes every flag false, heartbeat and ready
        // included.
        var status = Read(R.StatusWord) ?? 0;
        for (var bit = 0; bit < _flags.Length; bit++)
            _flags[bit].Publish((status >> bit & 1) != 0);
        Input(ErrorNumberSignal, R.ErrorNumber, r => r);
        Input(WarningNumberSignal, R.WarningNumber, r => r);
        Input(FunctionStatusSignal, R.FunctionStatus, r => r);
        Input(SafetyStatusSignal, R.SafetyStatus, r => r);
        Input(ProcessSignal, R.Process, r => r);
        Input(ActiveProcesslineSignal, R.ActiveProcessline, r => r);
        Input(CurrentSignal, R.CurrentActual, r => Amps<float>.From(r / 10f));
        Input(WeldingVoltageSignal, R.VoltageActual, r => Volts<float>.From(r / 10f));
        Input(WireFeedSpeedSignal, R.WireFeedActual, r => Speed<float>.From(r));
        Input(MotorCurrentM1Signal, R.MotorCurrentM1, r => Amps<float>.From(r / 100f));
        // M2 and M3 sit at the next two registers, 0x0114 and 0x0115, in hundredths of an amp, so
        // 1234 reads as 12.34 A.
        Input(MotorCurrentM2Signal, R.MotorCurrentM1 + 1, r => Amps<float>.From(r / 100f));
        Input(MotorCurrentM3Signal, R.MotorCurrentM1 + 2, r => Amps<float>.From(r / 100f));
        // Resistance comes in tenths and wire position in hundredths, so 57 gives 5.7 and 1234
        // gives 12.34.
        Input(ResistanceSignal, R.Resistance, r => r / 10f);
        Input(WirePositionSignal, R.WirePosition, r => r / 100f);
        Input(WireBufferLevelSignal, R.WireBufferLevel, r => r);
        Input(ActualAvcVoltageSignal, R.AvcVoltage, r => Volts<float>.From(r / 10f));
    }
}

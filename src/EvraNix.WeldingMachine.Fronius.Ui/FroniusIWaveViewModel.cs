using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using EvraNix.Drawing;
using EvraNix.Signals;
using RocketWelder.SDK.Devices.Welding;

namespace EvraNix.WeldingMachine.Fronius.Ui;

/// <summary>
/// View-model behind the welder UI: wraps an <see cref="IWeldingMachine"/> and exposes
/// raw values for binding. The SDK signals supply the values; this type reads them, formats
/// units where convenient (wire feed → m/min, motor currents → A) and implements
/// <see cref="INotifyPropertyChanged"/> so a view re-renders when any bound value changes.
/// Because it raises its own <see cref="PropertyChanged"/>, Blazor can observe it through
/// <c>INotifyPropertyChanged</c> — no static-events adapter needed.
/// </summary>
public sealed class FroniusIWaveViewModel : IDisposable, INotifyPropertyChanged
{
    private readonly FroniusIWaveWeldingMachine _w;
    private int _disposed;
    private const FroniusIWaveWorkingMode DefaultWorkingMode = FroniusIWaveWorkingMode.TwoStepCharacteristic;

    /// <summary>
    /// Raised (with an empty property name → "refresh all") whenever any bound value or the
    /// resolved working mode changes, so a view can re-render.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    public FroniusIWaveViewModel(IWeldingMachine device)
    {
        // A null device throws ArgumentNullException before the cast. Any device that is not a
        // FroniusIWaveWeldingMachine throws InvalidCastException here, so this view-model serves
        // only that one machine type.
        _w = (FroniusIWaveWeldingMachine)(device ?? throw new ArgumentNullException(nameof(device)));

        // Only these signals trigger a refresh, and each handler ignores its sample and raises a
        // refresh-all. Unsubscribed signals include the motor currents, resistance, most status
        // LEDs and the setpoints. Their values reach the view only on a refresh caused by one of
        // these signals or by a setter that raises one.
        Subscribe<FroniusIWaveWorkingMode>(_w.WorkingModeSignal, _ => OnPropertyChanged());
        Subscribe<WeldingMode>(_w.ModeSignal, _ => OnPropertyChanged());
        Subscribe<Amps<float>>(_w.CurrentSignal, _ => OnPropertyChanged());
        Subscribe<Volts<float>>(_w.WeldingVoltageSignal, _ => OnPropertyChanged());
        Subscribe<Speed<float>>(_w.WireFeedSpeedSignal, _ => OnPropertyChanged());
        Subscribe<bool>(_w.HeartbeatSignal, _ => OnPropertyChanged());
        Subscribe<bool>(_w.PowerSourceReadySignal, _ => OnPropertyChanged());
        Subscribe<bool>(_w.ProcessActiveSignal, _ => OnPropertyChanged());
        Subscribe<int>(_w.ErrorNumberSignal, _ => OnPropertyChanged());
        Subscribe<int>(_w.WarningNumberSignal, _ => OnPropertyChanged());
        Subscribe<int>(_w.ProcessSignal, _ => OnPropertyChanged());
        Subscribe<bool>(_w.WireForwardSignal, _ => OnPropertyChanged());
        Subscribe<bool>(_w.WireBackwardSignal, _ => OnPropertyChanged());
    }

    /// <summary>
    /// An empty property name tells INotifyPropertyChanged listeners that every property may have
    /// changed, so one event covers all bound values.
    /// </summary>
    private void OnPropertyChanged() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));

    /// <summary>The device this view-model wraps.</summary>
    public FroniusIWaveWeldingMachine Welder => _w;

    /// <summary>The current working mode (2-step characteristics until the device reports it).</summary>
    public FroniusIWaveWorkingMode CurrentWorkingMode =>
        _w.WorkingModeSignal.HasValue ? _w.WorkingModeSignal.Value : DefaultWorkingMode;

    /// <summary>
    /// False while CurrentWorkingMode is only the TwoStepCharacteristic fallback and not a
    /// device-reported value.
    /// </summary>
    public bool HasWorkingMode => _w.WorkingModeSignal.HasValue;

    public WeldingMode CurrentMode => _w.ModeSignal.HasValue ? _w.ModeSignal.Value : default;
    public float? CurrentA => _w.CurrentSignal.HasValue ? (float)_w.CurrentSignal.Value : null;
    public float? VoltageV => _w.WeldingVoltageSignal.HasValue ? (float)_w.WeldingVoltageSignal.Value : null;
    /// <summary>Wire-feed speed in m/min (the device reports it in mm/min).</summary>
    public float? WireFeedMMin => _w.WireFeedSpeedSignal.HasValue ? (float)_w.WireFeedSpeedSignal.Value / 1000f : null;
    public float? MotorCurrentM1A => _w.MotorCurrentM1Signal.HasValue ? (float)_w.MotorCurrentM1Signal.Value : null;
    public float? MotorCurrentM2A => _w.MotorCurrentM2Signal.HasValue ? (float)_w.MotorCurrentM2Signal.Value : null;
    public float? MotorCurrentM3A => _w.MotorCurrentM3Signal.HasValue ? (float)_w.MotorCurrentM3Signal.Value : null;
    public float? ResistanceMOhm => _w.ResistanceSignal.HasValue ? _w.ResistanceSignal.Value : null;
    public float? WirePositionMm => _w.WirePositionSignal.HasValue ? _w.WirePositionSignal.Value : null;
    public int? WireBufferLevelPct => _w.WireBufferLevelSignal.HasValue ? _w.WireBufferLevelSignal.Value : null;
    public int? ErrorNumber => _w.ErrorNumberSignal.HasValue ? _w.ErrorNumberSignal.Value : null;
    public int? WarningNumber => _w.WarningNumberSignal.HasValue ? _w.WarningNumberSignal.Value : null;
    /// <summary>Actual arc voltage measured by the power source (AVC sense).</summary>
    public float? ActualAvcVoltageV => _w.ActualAvcVoltageSignal.HasValue ? (float)_w.ActualAvcVoltageSignal.Value : null;

    /// <summary>
    /// Every boolean status LED with a resolved label, in catalog order. The view renders this
    /// as one generic LED grid (mirroring the register dump) instead of one hard-coded block
    /// per LED, so newly mapped status bits show up without another UI edit.
    /// </summary>
    public IReadOnlyList<(string Label, bool On)> StatusLeds =>
    [
        ("Heartbeat", Flag(_w.HeartbeatSignal)),
        ("Power source ready", Flag(_w.PowerSourceReadySignal)),
        ("Warning", Flag(_w.WarningSignal)),
        ("Process active", Flag(_w.ProcessActiveSignal)),
        ("Current flow", Flag(_w.CurrentFlowSignal)),
        ("Arc stable", Flag(_w.ArcStableSignal)),
        ("Main current", Flag(_w.MainCurrentSignal)),
        ("Touch signal", Flag(_w.TouchSignalSignal)),
        ("Collisionbox active", Flag(_w.CollisionboxActiveSignal)),
        ("Robot motion release", Flag(_w.RobotMotionReleaseSignal)),
        ("Wire stick", Flag(_w.WireStickWorkpieceSignal)),
        ("Characteristic valid", Flag(_w.CharacteristicValidSignal)),
        ("Cmd value out of range", Flag(_w.CommandValueOutOfRangeSignal)),
        ("Correction out of range", Flag(_w.CorrectionOutOfRangeSignal)),
        ("Limit signal", Flag(_w.LimitSignalSignal)),
        ("System not ready", Flag(_w.SystemNotReadySignal)),
    ];

    /// <summary>
    /// A null signal, a signal with no value and a false value all render the LED as off.
    /// </summary>
    private static bool Flag(ISignal<bool>? s) => s != null && s.HasValue && s.Value;

    /// <summary>
    /// Function status (arc behaviour) as a label — Free arc / Short arc / Long arc, with the
    /// additional characteristics-2 flags appended when present.
    /// </summary>
    public string FunctionStatusLabel => EnumLabel(FroniusIWaveRegisterMap.FunctionStatusOptions, _w.FunctionStatusSignal);

    /// <summary>Safety status as a label.</summary>
    public string SafetyStatusLabel => EnumLabel(FroniusIWaveRegisterMap.SafetyStatusOptions, _w.SafetyStatusSignal);

    /// <summary>Process as a label.</summary>
    public string ProcessLabel => EnumLabel(FroniusIWaveRegisterMap.ProcessBitOptions, _w.ProcessSignal);

    /// <summary>Active processline as a label.</summary>
    public string ActiveProcesslineLabel => EnumLabel(FroniusIWaveRegisterMap.ProcesslineOptions, _w.ActiveProcesslineSignal);

    /// <summary>
    /// No value yields a dash, and a value missing from options yields e.g. "value 7". If two
    /// options share a value, the first in array order wins.
    /// </summary>
    private static string EnumLabel(EnumOption[] options, ISignal<int> s)
    {
        if (!s.HasValue) return "—";
        int v = s.Value;
        return options.FirstOrDefault(o => o.Value == v)?.Label ?? $"value {v}";
    }

    /// <summary>
    /// Writes the working-mode register. Change-driven: skips the write when the mode is
    /// already current (no re-send on every UI re-render),
    /// otherwise writes — the device and its signal own the value, no local caching.
    /// </summary>
    public void SetWorkingMode(FroniusIWaveWorkingMode mode)
    {
        // HasWorkingMode is checked first because CurrentWorkingMode reports the
        // TwoStepCharacteristic fallback before the device answers. Without this check, requesting
        // that mode at start-up would be skipped and never written.
        if (HasWorkingMode && mode == CurrentWorkingMode) return;
        _w.WorkingMode = mode;
        // This is raised here as well as from the WorkingModeSignal subscription, so the view
        // re-renders even if the signal reports no change.
        OnPropertyChanged();
    }

    public bool WeldingOn => _w.WeldingStartSignal is { HasValue: true } t && t.Value;

    public void SetWeldingStart(bool on)
    {
        // Unlike SetWorkingMode, there is no change guard: every call assigns WeldingStart, even
        // when the value is already set.
        _w.WeldingStart = on;
        OnPropertyChanged();
    }

    public bool GasOn => _w.GasSignal is { HasValue: true } g && g.Value;

    public void SetGas(bool on)
    {
        _w.Gas = on;
        OnPropertyChanged();
    }

    /// <summary>Job number (0–1000). Change-driven: signal.Set no-ops on an unchanged value.</summary>
    public int JobNumber
    {
        get => _w.JobNumberSignal.HasValue ? _w.JobNumberSignal.Value : 0;
        // The value is clamped to 0–1000 before the signal sees it, e.g. 1500 → 1000 and -3 → 0.
        // The getter's 0 fallback cannot be told apart from a reported job 0.
        set => _w.JobNumberSignal.Set(Math.Clamp(value, 0, 1000));
    }

    // ── Dynamic setpoint sections ────────────────────────────────────────────
    // The live function-status mode (CurrentWorkingMode) alone decides which setpoints are
    // written: each working mode only has a subset of the setpoint registers, and writing the
    // others is meaningless churn. The device signals (WireFeedSpeedSetpointSignal & co.) keep
    // their last values regardless, so switching back restores the controls without rewriting.

    private bool IsCharacteristic
    {
        get
        {
            var m = CurrentWorkingMode;
            return m == FroniusIWaveWorkingMode.TwoStepCharacteristic
                || m == FroniusIWaveWorkingMode.SpecialTwoStepCharacteristics;
        }
    }

    /// <summary>
    /// Any mode outside the characteristics pair, Standard-Manual and Job falls into
    /// ShowNoSetpointsHint. A new mode therefore shows no setpoint editors until it is added to one
    /// of these checks.
    /// </summary>
    private bool IsStdManual => CurrentWorkingMode == FroniusIWaveWorkingMode.MigStandardManualTwoStep;
    private bool IsJob => CurrentWorkingMode == FroniusIWaveWorkingMode.Job;

    /// <summary>Characteristics modes drive the wire feed speed directly.</summary>
    public bool ShowWireFeedSetpoint => IsCharacteristic;
    /// <summary>Power correction participates in Job mode only.</summary>
    public bool ShowPowerCorrection => IsJob;
    /// <summary>Arc-length correction: characteristics modes and Job.</summary>
    public bool ShowArcLengthCorrection => IsCharacteristic || IsJob;
    /// <summary>Manual mode drives the voltage setpoint.</summary>
    public bool ShowVoltageSetpoint => IsStdManual;
    /// <summary>Dyn. pulse correction is documented valid in the characteristics modes only.</summary>
    public bool ShowPulseDynamicCorrection => IsCharacteristic;
    /// <summary>Dynamics is a Standard-Manual setpoint.</summary>
    public bool ShowDynamic => IsStdManual;
    /// <summary>Modes with no setpoint at all: internal params, idle, R/L measurement, etc.</summary>
    public bool ShowNoSetpointsHint => !IsCharacteristic && !IsStdManual && !IsJob;

    /// <summary>Probe/wire feed speed setpoint, m/min (the UI face of WireFeedSpeedSetpoint, mm/min).</summary>
    public float WireFeedSpeedSetpointMMin
    {
        // This reads 0 when the device has not reported. The setter scales by 1000 without
        // clamping, e.g. 7.5 m/min → 7500 mm/min.
        get => _w.WireFeedSpeedSetpointSignal.HasValue ? (float)_w.WireFeedSpeedSetpointSignal.Value / 1000f : 0f;
        set => _w.WireFeedSpeedSetpointSignal.Set(Speed<float>.From(value * 1000f));
    }

    /// <summary>Power correction ±10 % (Job mode only).</summary>
    public float PowerCorrection
    {
        get => _w.PowerCorrectionSignal.HasValue ? _w.PowerCorrectionSignal.Value : 0f;
        // The value is passed through without the ±10 clamp that the other corrections get.
        set => _w.PowerCorrectionSignal.Set(value);
    }

    /// <summary>Inclusive ±10 % range of <see cref="ArcLengthCorrection"/>.</summary>
    public const float CorrectionMin = -10f, CorrectionMax = 10f, CorrectionStep = 0.1f;

    /// <summary>Arc-length correction, documented span ±10 % — clamped on the way in.</summary>
    public float ArcLengthCorrection
    {
        get => _w.ArcLengthCorrectionSignal.HasValue ? _w.ArcLengthCorrectionSignal.Value : 0f;
        // Input outside the span is pulled to the nearest limit, e.g. 12.5 → 10 and -11 → -10.
        set => _w.ArcLengthCorrectionSignal.Set(Math.Clamp(value, CorrectionMin, CorrectionMax));
    }

    /// <summary>Welding voltage setpoint, V (Standard-Manual modes only).</summary>
    public float WeldingVoltageSetpointV
    {
        get => _w.WeldingVoltageSetpointSignal.HasValue ? (float)_w.WeldingVoltageSetpointSignal.Value : 0f;
        set => _w.WeldingVoltageSetpointSignal.Set(Volts<float>.From(value));
    }

    /// <summary>Dyn. pulse correction ±10 % (characteristics modes) — clamped on the way in.</summary>
    public float PulseDynamicCorrection
    {
        get => _w.PulseDynamicCorrectionSignal.HasValue ? _w.PulseDynamicCorrectionSignal.Value : 0f;
        set => _w.PulseDynamicCorrectionSignal.Set(Math.Clamp(value, CorrectionMin, CorrectionMax));
    }

    /// <summary>Dynamics ±10 % (Standard-Manual modes) — clamped on the way in.</summary>
    public float Dynamic
    {
        get => _w.DynamicSignal.HasValue ? _w.DynamicSignal.Value : 0f;
        set => _w.DynamicSignal.Set(Math.Clamp(value, CorrectionMin, CorrectionMax));
    }

    /// <summary>
    /// Job welding speed, cm/min — the signal value scaled down by 10 on the way out and
    /// up by 10 on the way in.
    /// </summary>
    public float WeldingSpeedCmMin
    {
        // Round trip: a signal value of 500 reads as 50, and writing 42 sets 420. No clamp is
        // applied.
        get => _w.WeldingSpeedSignal.HasValue ? (float)_w.WeldingSpeedSignal.Value / 10f : 0f;
        set => _w.WeldingSpeedSignal.Set(Speed<float>.From(value * 10f));
    }

    /// <summary>Processline selection: 0 = processline 1 / 1 = processline 2 / 2 = automatic.</summary>
    public int ProcesslineSelection
    {
        get => _w.ProcesslineSelectionSignal.HasValue ? _w.ProcesslineSelectionSignal.Value : 0;
        // Values outside 0–2 snap to the nearest option, e.g. 5 → 2 (automatic) and -1 → 0
        // (processline 1).
        set => _w.ProcesslineSelectionSignal.Set(Math.Clamp(value, 0, 2));
    }

    /// <summary>Twin mode: 0 single-wire / 1 TWIN-slave / 2 TWIN-master without sync / 3 TWIN-master with sync.</summary>
    public int TwinMode
    {
        get => _w.TwinModeSignal.HasValue ? _w.TwinModeSignal.Value : 0;
        set => _w.TwinModeSignal.Set(Math.Clamp(value, 0, 3));
    }

    /// <summary>Seam number (0–65535).</summary>
    public int SeamNumber
    {
        get => _w.SeamNumberSignal.HasValue ? _w.SeamNumberSignal.Value : 0;
        // 0–65535 is the range of an unsigned 16-bit value, e.g. 70000 → 65535.
        set => _w.SeamNumberSignal.Set(Math.Clamp(value, 0, 65535));
    }

    // ── Operation-tab switches ────────────────────────────────────────────────

    public bool TouchSensing
    {
        get => _w.TouchSensing;
        // The wrapped property is written first, then a refresh-all is raised so the view re-reads
        // _w.TouchSensing.
        set { _w.TouchSensing = value; OnPropertyChanged(); }
    }

    public bool TeachMode
    {
        get => _w.TeachMode;
        set { _w.TeachMode = value; OnPropertyChanged(); }
    }

    public bool WeldingSimulation
    {
        get => _w.WeldingSimulation;
        set { _w.WeldingSimulation = value; OnPropertyChanged(); }
    }

    /// <summary>Acknowledges the active power-source error — one-shot pulse.</summary>
    public void PulseErrorQuit() => _w.PulseErrorQuit();

    /// <summary>Manual/service: actuates the torch's external gas valve.</summary>
    public void PulseTorchBlowOut() => _w.PulseTorchBlowOut();

    public bool WireForward
    {
        get => _w.WireForward;
        set
        {
            // This is independent of WireBackward: setting one does not clear the other, so both
            // can be true at once.
            _w.WireForward = value;
            OnPropertyChanged();
        }
    }

    public bool WireBackward
    {
        get => _w.WireBackward;
        set
        {
            _w.WireBackward = value;
            OnPropertyChanged();
        }
    }

    public bool IsInching => WireForward || WireBackward;

    // ── Signal subscriptions ──────────────────────────────────────────────────

    private readonly List<IDisposable> _subscriptions = new();

    /// <summary>
    /// Each handle returned by Subscribe is kept so that Dispose can release it.
    /// </summary>
    private void Subscribe<T>(ISignal<T> signal, Action<Sample<T>> onSample)
        => _subscriptions.Add(signal.Subscribe(onSample));

    public void Dispose()
    {
        // Interlocked.Exchange lets only the first Dispose call release the subscriptions, even
        // among concurrent callers. Later calls return at once.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        foreach (var s in _subscriptions) s.Dispose();
        _subscriptions.Clear();
    }

    /// <summary>
    /// Working modes a user may request. The read-only levels are intentionally omitted.
    /// </summary>
    public static IReadOnlyList<(string Label, FroniusIWaveWorkingMode Mode)> SelectableWorkingModes { get; } =
    [
        ("Internal parameter selection", FroniusIWaveWorkingMode.InternalParameterSelection),
        ("Special 2-step characteristics", FroniusIWaveWorkingMode.SpecialTwoStepCharacteristics),
        ("Job", FroniusIWaveWorkingMode.Job),
        ("2-step characteristics", FroniusIWaveWorkingMode.TwoStepCharacteristic),
        ("MIG/MAG Standard-Manual 2-step", FroniusIWaveWorkingMode.MigStandardManualTwoStep),
        ("Idle", FroniusIWaveWorkingMode.Idle),
        ("Stop coolant pump", FroniusIWaveWorkingMode.StopCoolantPump),
        ("R/L measurement", FroniusIWaveWorkingMode.RlMeasurement),
    ];
}

namespace EvraNix.WeldingMachine.Fronius.Ui;

using EvraNix.Drawing;
using RocketWelder.SDK.Devices.Welding;
using System.ComponentModel;

/// <summary>
/// Operator-facing view-model over one Fronius TPS5000 welder.
/// Live readings come back through the welder's signals: every current / voltage /
/// wire-feed / process-status sample becomes a change notification.
///
/// Setpoint writes go through the welder's setpoints
/// (<see cref="FroniusWeldingMachine_TPS5000.PowerCorrection"/>,
/// <see cref="FroniusWeldingMachine_TPS5000.WeldingVoltageSetpoint"/>,
/// <see cref="FroniusWeldingMachine_TPS5000.WireFeedSpeedSetpoint"/>,
/// <see cref="FroniusWeldingMachine_TPS5000.Dynamics"/>,
/// <see cref="FroniusWeldingMachine_TPS5000.ArcLengthCorrection"/>,
/// <see cref="FroniusWeldingMachine_TPS5000.JobNumberSignal"/>,
/// <see cref="FroniusWeldingMachine_TPS5000.SynergyProcess"/>,
/// <see cref="FroniusWeldingMachine_TPS5000.GunModeSignal"/>): a tap stores the clamped
/// target, and a 200 ms watcher re-renders whenever a setpoint's sync state changes.
///
/// Mode buttons go through <see cref="RequestMode"/>, which sends exactly one
/// <see cref="WeldingMode"/> command, only while the welder is online and idle.
/// </summary>
public sealed class FroniusWelderViewModel : IDisposable, INotifyPropertyChanged
{
    /// <summary>Operator labels for the three welding modes; <see cref="ModeButtons"/> lists them in display order.</summary>
    public static IReadOnlyList<(string Label, WeldingMode Mode)> ModeButtonList { get; } =
        [
            (Label: "Job", Mode: WeldingMode.Job),
            (Label: "Synergic", Mode: WeldingMode.Synergic),
            (Label: "Standard", Mode: WeldingMode.Standard),
        ];

    /// <summary>Same three modes for the mode selector, standard first.</summary>
    public static IReadOnlyList<(string Label, WeldingMode Mode)> SelectableModes { get; } =
        [
            (Label: "MIG/MAG standard", Mode: WeldingMode.Standard),
            (Label: "MIG/MAG synergy", Mode: WeldingMode.Synergic),
            (Label: "Job", Mode: WeldingMode.Job),
        ];

    /// <summary>Gun modes for the radio group, ascending — value order equals protocol code.</summary>
    public static IReadOnlyList<(string Label, int Code)> GunModes { get; } =
        [
            (Label: "2-Takt (2-step)", Code: 0),
            (Label: "4-Takt (4-step)", Code: 1),
            (Label: "Special 4-step", Code: 2),
            (Label: "Spot welding", Code: 3),
        ];

    /// <remarks>
    /// Operator labels for common synergic program numbers. Informative only — the picker
    /// accepts any number up to <see cref="SynergyProcessMax"/>; catalogs differ per installation.
    /// </remarks>
    public static IReadOnlyList<(string Label, int ProgramNumber)> SynergyPrograms { get; } =
        [
            (Label: "01 — Steel CO2 0.8 mm", ProgramNumber: 1),
            (Label: "02 — Steel CO2 1.0 mm", ProgramNumber: 2),
            (Label: "03 — Steel CO2 1.2 mm", ProgramNumber: 3),
            (Label: "04 — Steel Ar/CO2 0.8 mm", ProgramNumber: 4),
            (Label: "05 — Steel Ar/CO2 1.0 mm", ProgramNumber: 5),
            (Label: "06 — Steel Ar/CO2 1.2 mm", ProgramNumber: 6),
            (Label: "07 — CrNi Ar/CO2 1.0 mm", ProgramNumber: 7),
            (Label: "08 — AlMg Ar 1.0 mm", ProgramNumber: 8),
            (Label: "09 — AlMg Ar 1.2 mm", ProgramNumber: 9),
        ];

    /// <summary>What the panel shows when the welder refused the E-range read.</summary>
    public const string LicenceHintText = "Welder refused E-range read, Gateway Level 1 licence required";

    /// <summary>Disabled caption for the probe buttons while a scan is in flight.</summary>
    public const string ScanLockCaption = "Scan in progress — cancel it first";

    private readonly FroniusWeldingMachine_TPS5000 _welder;

    /// <summary>
    /// Holds 0 or 1 and is flipped once, by Interlocked.Exchange in Dispose.
    /// </summary>
    private int _disposed;
    private readonly List<IDisposable> _subscriptions = new();
    private readonly CancellationTokenSource _syncWatchCts = new();
    /// <summary>
    /// Starts at -1, which has every bit set. SyncSignature only ever sets bits 0–16, so the first
    /// tick can never match it and always raises a notification.
    /// </summary>
    private int _syncSignature = -1;
    /// <summary>
    /// Holds 1 when a sample arrived since the watcher's last tick. Signal callbacks set it, and
    /// only the watcher reads and clears it.
    /// </summary>
    private int _renderAfterSample;
    /// <summary>
    /// Until TrackPanelScan wires in a probe, no scan counts as in flight.
    /// </summary>
    private Func<bool> _panelScanRunning = static () => false;

    // Operator envelope.
    public const float CorrectionMin = -100f, CorrectionMax = 100f, CorrectionStep = 1f;
    public const float PowerMin = 0f, PowerMax = 100f;
    public const float ArcLengthMin = -10f, ArcLengthMax = 10f, ArcLengthMaxLiveDelta = 4f;
    public const float VoltageMaxLiveDelta = 10f;
    public const float CorrectionMaxLiveDelta = 20f;
    public const float WireFeedMaxLiveDeltaMMin = 5f;
    public const int JobNumberMin = 0;
    public const int SynergyProcessMin = 0, SynergyProcessMax = 255;

    // Fallback until the welder's limits are known.
    private const float FallbackWireFeedMinMMin = 0.5f,
        FallbackWireFeedMaxMMin = 22f,
        FallbackVoltageMinV = 10f,
        FallbackVoltageMaxV = 40f;

    public FroniusWelderViewModel(FroniusWeldingMachine_TPS5000 welder)
    {
        // The null check runs before any subscription, so a null welder leaves nothing subscribed.
        _welder = welder ?? throw new ArgumentNullException(nameof(welder));

        // Every welder signal re-renders the panel on each sample.
        Subscribe(_welder.ModeSignal, _ => OnPropertyChanged());
        Subscribe(_welder.CurrentSignal, _ => OnPropertyChanged());
        Subscribe(_welder.TargetCurrentSignal, _ => OnPropertyChanged());
        Subscribe(_welder.WeldingVoltageSignal, _ => OnPropertyChanged());
        Subscribe(_welder.WireFeedSpeedSignal, _ => OnPropertyChanged());
        Subscribe(_welder.ProcessActiveSignal, _ => OnPropertyChanged());
        Subscribe(_welder.RobotReadySignal, _ => OnPropertyChanged());
        Subscribe(_welder.WireForwardSignal, _ => OnPropertyChanged());
        Subscribe(_welder.WireBackwardSignal, _ => OnPropertyChanged());
        Subscribe(_welder.GunModeSignal, _ => OnPropertyChanged());
        Subscribe(_welder.JobNumberSignal, _ => OnPropertyChanged());
        Subscribe(_welder.SynergyProcess, _ => OnPropertyChanged());
        Subscribe(_welder.GasSignal, _ => OnPropertyChanged());
        Subscribe(_welder.WeldingStartSignal, _ => OnPropertyChanged());

        // This call is not awaited. The loop keeps running in the background until Dispose cancels
        // the token.
        WatchSyncStateAsync(_syncWatchCts.Token);
    }

    /// <summary>
    /// 200 ms sync watcher: PropertyChanged fires when the sync state changed or when a
    /// signal sample arrived since the last check.
    /// </summary>
    private async Task WatchSyncStateAsync(CancellationToken ct)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(200));
        // Cancellation from Dispose surfaces as OperationCanceledException from
        // WaitForNextTickAsync and ends the loop quietly. The timer is disposed by the using
        // declaration.
        try
        {
            // Because of ConfigureAwait(false), PropertyChanged from this loop is raised outside
            // any captured context. Handlers have to marshal to their UI thread themselves.
            while (await timer.WaitForNextTickAsync(ct).ConfigureAwait(false))
            {
                var signature = SyncSignature();
                // Exchange reads and clears the flag in one step. A sample that lands after this
                // line sets it again and is picked up on the next tick, and several samples
                // between two ticks collapse into one notification.
                var render = Interlocked.Exchange(ref _renderAfterSample, 0) == 1;

                if (signature == _syncSignature && !render)
                    continue;

                _syncSignature = signature;
                OnPropertyChanged();
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Each state gets one bit, so any flip changes the integer. Bits 0–11 hold the flags, bits
    /// 12–15 the confirmed mode, and bit 16 the panel scan.
    /// </summary>
    private int SyncSignature()
    {
        var sig = 0;

        if (PowerCorrectionSyncing)
            sig |= 1 << 0;
        if (ArcLengthCorrectionSyncing)
            sig |= 1 << 1;
        if (DynamicsSyncing)
            sig |= 1 << 2;
        if (WireFeedSyncing)
            sig |= 1 << 3;
        if (VoltageSyncing)
            sig |= 1 << 4;
        if (JobNumberSyncing)
            sig |= 1 << 5;
        if (SynergyProcessSyncing)
            sig |= 1 << 6;
        if (ModeSyncing)
            sig |= 1 << 7;
        if (GunModeSyncing)
            sig |= 1 << 8;
        if (ERangeRefused)
            sig |= 1 << 9;
        if (IsOnline)
            sig |= 1 << 10;

        if (_welder.IsProbing)
            sig |= 1 << 11;

        // Only the low four bits of the mode are kept. For example, mode value 2 contributes 2 <<
        // 12 = 8192. Modes that agree in those four bits produce the same signature.
        sig |= ((int)ConfirmedMode & 0xF) << 12;

        if (PanelScanInFlight)
            sig |= 1 << 16;

        return sig;
    }

    public bool PowerCorrectionSyncing => _welder.IsSyncing(FroniusSetpointId.PowerCorrection);
    public bool ArcLengthCorrectionSyncing => _welder.IsSyncing(FroniusSetpointId.ArcLengthCorrection);
    public bool DynamicsSyncing => _welder.IsSyncing(FroniusSetpointId.Dynamics);
    public bool WireFeedSyncing => _welder.IsSyncing(FroniusSetpointId.WireFeedSpeed);
    public bool VoltageSyncing => _welder.IsSyncing(FroniusSetpointId.WeldingVoltage);
    public bool JobNumberSyncing => _welder.IsSyncing(FroniusSetpointId.JobNumber);
    public bool SynergyProcessSyncing => _welder.IsSyncing(FroniusSetpointId.SynergyProcess);
    public bool GunModeSyncing => _welder.IsSyncing(FroniusSetpointId.GunMode);

    /// <summary>
    /// Operator labels for the three welding modes, in the panel's button order.
    /// </summary>
    public IReadOnlyList<(string Label, WeldingMode Mode)> ModeButtons => ModeButtonList;

    /// <summary>The mode the welder last confirmed.</summary>
    public WeldingMode ConfirmedMode => _welder.ConfirmedMode;

    public bool ModeSyncing => _welder.IsSyncing(FroniusSetpointId.Mode);

    /// <summary>True while the welder is online.</summary>
    public bool IsOnline => _welder.IsOnline;

    /// <summary>
    /// True once the welder has refused the E-range read (gateway licence required).
    /// </summary>
    public bool ERangeRefused => _welder.ERangeRefused;

    /// <summary>Wires the shell's scan-liveness probe into the panel-scan disable rule.</summary>
    public void TrackPanelScan(Func<bool> isScanning) =>
        _panelScanRunning = isScanning ?? throw new ArgumentNullException(nameof(isScanning));

    /// <summary>
    /// True only while a panel scan is genuinely in flight — the welder is probing AND
    /// the scan runner reports itself alive. False before the runner is wired.
    /// </summary>
    public bool PanelScanInFlight => _welder.IsProbing && _panelScanRunning();

    /// <summary>
    /// A welding-mode command is allowed only while the welder is online, no process is
    /// active and no panel scan is in flight.
    /// </summary>
    public bool CanChangeMode => IsOnline && !ProcessActive && !PanelScanInFlight;

    /// <summary>Caption shown while mode changes are locked; null when they are tappable.</summary>
    public string? ModeLockCaption =>
        IsOnline
            ? ProcessActive
                ? "Mode is locked while the arc is on"
                : PanelScanInFlight
                    ? ScanLockCaption
                    : null
            : "Welder offline";

    /// <summary>
    /// Tapped mode button. Exactly one welding-mode command, only while idle and online,
    /// and only the real TPS codes (Standard/Synergic/Job).
    /// </summary>
    public void RequestMode(WeldingMode mode)
    {
        // Tapping the already confirmed mode sends nothing.
        if (!CanChangeMode || mode == ConfirmedMode)
            return;

        // Only modes listed in ModeButtonList are sent. Any other enum value is dropped without a
        // command.
        if (!ModeButtonList.Any(b => b.Mode == mode))
            return;

        _welder.ModeSignal.Set(mode);
    }

    /// <summary>One welding-mode pad's display states. The consumer owns the widgets
    /// and styles from these booleans.</summary>
    public IReadOnlyList<ModeButtonView> ModeButtonStates()
    {
        var confirmed = ConfirmedMode;
        var syncing = ModeSyncing;
        // This is the last commanded mode, or the enum default before any command.
        var tapped = _welder.ModeSignal.HasValue ? _welder.ModeSignal.Value : default;
        var disabled = !CanChangeMode;

        // A button lights only when its mode is confirmed and no mode sync is running. So while a
        // sync runs, no button is lit and only the tapped one shows as syncing.
        return ModeButtonList.Select(b => new ModeButtonView(
            b.Label,
            b.Mode,
            Lit: confirmed == b.Mode && !syncing,
            Syncing: syncing && tapped == b.Mode,
            Disabled: disabled)).ToArray();
    }

    /// <summary>Job selection is allowed only while idle, online and not probing.</summary>
    public bool CanSelectJob => IsOnline && !ProcessActive && !_welder.IsProbing;

    /// <summary>The welder's job-selection refusal, if any.</summary>
    public JobProbeStop ProbeBlocker => _welder.ProbeBlocker;

    /// <summary>Highest job number the picker accepts, as the welder reports it.</summary>
    public int MaxSelectableJob => _welder.MaxSelectableJob;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// An empty property name tells listeners that every property may have changed.
    /// </summary>
    private void OnPropertyChanged() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));

    /// <summary>The underlying welder.</summary>
    public FroniusWeldingMachine_TPS5000 Welder => _welder;

    /// <summary>Current welding mode for the panel's group visibility.</summary>
    public WeldingMode CurrentMode => _welder.ModeSignal.HasValue ? _welder.ModeSignal.Value : default;

    /// <summary>Applied welding current in amperes; null before the first report.</summary>
    public float? CurrentA => _welder.CurrentSignal.HasValue ? (float)_welder.CurrentSignal.Value : null;

    /// <summary>Target current — the setpoint value, not nominal power.</summary>
    public float? TargetCurrentA => _welder.TargetCurrentSignal.HasValue ? (float)_welder.TargetCurrentSignal.Value : null;

    /// <summary>Welding voltage in volts; null before the first report.</summary>
    public float? VoltageV => _welder.WeldingVoltageSignal.HasValue ? (float)_welder.WeldingVoltageSignal.Value : null;

    /// <summary>Wire feed speed in operator units (m/min), converted from the signal's
    /// mm/min; null before the first report.</summary>
    public float? WireFeedMMin => _welder.WireFeedSpeedSignal.HasValue ? (float)_welder.WireFeedSpeedSignal.Value / 1000f : null;

    /// <summary>Process-active status as the welder reports it.</summary>
    public bool ProcessActive => _welder.ProcessActiveSignal.HasValue && _welder.ProcessActiveSignal.Value;

    /// <summary>Robot-ready signal to the welder.</summary>
    public bool RobotReady
    {
        // This returns false both before the first report and when the welder reports false.
        get => _welder.RobotReadySignal.HasValue && _welder.RobotReadySignal.Value;

        set => _welder.RobotReadySignal.Set(value);
    }

    /// <summary>Shielding gas on/off.</summary>
    public bool Gas
    {
        get => _welder.GasSignal?.HasValue == true && _welder.GasSignal.Value;

        set => _welder.GasSignal.Set(value);
    }

    /// <summary>
    /// Wire inch drive — forward, backward or stopped.
    /// </summary>
    public WireJogDirection WireJog
    {
        // If both directions report true, Forward wins.
        get =>
            _welder.WireForwardSignal is { HasValue: true, Value: true } ? WireJogDirection.Forward
            : _welder.WireBackwardSignal is { HasValue: true, Value: true } ? WireJogDirection.Backward
            : WireJogDirection.Stopped;

        set
        {
            if (value == WireJogDirection.Forward)
                _welder.WireInchForward();
            else if (value == WireJogDirection.Backward)
                _welder.WireInchBackward();
            else
                _welder.WireInchStop();
        }
    }

    /// <summary>The job-number picker exists only in Job mode; Standard/Synergic show the
    /// Standard/Synergic setpoints instead.</summary>
    public bool ShowJobGroup => CurrentMode == WeldingMode.Job;
    public bool ShowSynergyGroup => CurrentMode == WeldingMode.Synergic;
    public bool ShowStandardSetpoints => CurrentMode == WeldingMode.Standard;

    /// <summary>Power correction, arc length correction and dynamics — shown in Standard
    /// and Synergic.</summary>
    public bool ShowArcShaping => CurrentMode is WeldingMode.Standard or WeldingMode.Synergic;

    /// <summary>Gun mode is shown in Standard and Synergic only.</summary>
    public bool ShowGunMode => CurrentMode is WeldingMode.Standard or WeldingMode.Synergic;

    /// <summary>Gun-mode code 0–3.</summary>
    public int GunMode
    {
        get => _welder.GunModeSignal?.HasValue == true ? _welder.GunModeSignal.Value : 0;
        // Out-of-range codes clamp to the ends, so 5 becomes 3 and -1 becomes 0, matching the four
        // GunModes entries.
        set => _welder.GunModeSignal.Set(Math.Clamp(value, 0, 3));
    }

    /// <summary>
    /// Wire-feed setpoint floor in m/min, from the welder's limits;
    /// a conservative fallback until they are known.
    /// </summary>
    public float WireFeedSetpointMinMMin => _welder.Limits is { } l ? l.MinFeederMmMin / 1000f : FallbackWireFeedMinMMin;

    /// <summary>Wire-feed setpoint ceiling in m/min, from the welder's limits.</summary>
    public float WireFeedSetpointMaxMMin => _welder.Limits is { } l ? l.MaxFeederMmMin / 1000f : FallbackWireFeedMaxMMin;

    /// <summary>True once the welder's limits are known; until then the setpoints use estimated bounds.</summary>
    public bool HasRuntimeLimits => _welder.Limits is not null;

    /// <summary>Welding-voltage setpoint floor in V, from the welder's limits.</summary>
    public float VoltageSetpointMinV => _welder.Limits is { } l ? l.MinVoltageV : FallbackVoltageMinV;

    /// <summary>Welding-voltage setpoint ceiling in V, from the welder's limits.</summary>
    public float VoltageSetpointMaxV => _welder.Limits is { } l ? l.MaxVoltageV : FallbackVoltageMaxV;

    public float PowerCorrection
    {
        get => _welder.PowerCorrection.HasValue ? _welder.PowerCorrection.Value : 0f;

        // This is clamped to PowerMin–PowerMax (0–100), not the wider −100…100 correction range
        // that Dynamics uses.
        set => _welder.PowerCorrection.Set(Math.Clamp(value, PowerMin, PowerMax));
    }

    public float ArcLengthCorrection
    {
        get => _welder.ArcLengthCorrection.HasValue ? _welder.ArcLengthCorrection.Value : 0f;

        set => _welder.ArcLengthCorrection.Set(Math.Clamp(value, ArcLengthMin, ArcLengthMax));
    }

    public float Dynamics
    {
        get => _welder.Dynamics.HasValue ? _welder.Dynamics.Value : 0f;

        set => _welder.Dynamics.Set(Math.Clamp(value, CorrectionMin, CorrectionMax));
    }

    public float WireFeedSpeedSetpointMMin
    {
        // Before any value arrives the getter reports 0, which lies below even the fallback floor
        // of 0.5 m/min.
        get => _welder.WireFeedSpeedSetpoint.HasValue ? (float)_welder.WireFeedSpeedSetpoint.Value / 1000f : 0f;

        // The value is clamped in m/min and then scaled to mm/min. For example, 7.25 becomes 7250.
        // With fallback limits, 30 clamps to 22 and is sent as 22000.
        set => _welder.WireFeedSpeedSetpoint.Set(Speed<float>.From(
            Math.Clamp(value, WireFeedSetpointMinMMin, WireFeedSetpointMaxMMin) * 1000f));
    }

    public float WeldingVoltageSetpointV
    {
        get => _welder.WeldingVoltageSetpoint.HasValue ? (float)_welder.WeldingVoltageSetpoint.Value : 0f;

        // Math.Clamp throws ArgumentException if the limits report a minimum above the maximum.
        set => _welder.WeldingVoltageSetpoint.Set(Volts<float>.From(Math.Clamp(value, VoltageSetpointMinV, VoltageSetpointMaxV)));
    }

    public int JobNumber
    {
        get => _welder.JobNumberSignal.HasValue ? _welder.JobNumberSignal.Value : 0;

        // The ceiling is the MaxSelectableJob the welder reports. If that is below JobNumberMin
        // (0), Math.Clamp throws ArgumentException.
        set => _welder.JobNumberSignal.Set(Math.Clamp(value, JobNumberMin, MaxSelectableJob));
    }

    /// <summary>Synergic program number. Informative — catalogs differ per installation,
    /// so the picker accepts any number in range.</summary>
    public int SynergyProcess
    {
        get => _welder.SynergyProcess.HasValue ? _welder.SynergyProcess.Value : 0;

        set => _welder.SynergyProcess.Set(Math.Clamp(value, SynergyProcessMin, SynergyProcessMax));
    }

    /// <summary>
    /// Subscribes to a welder signal; each sample marks a re-render for the sync watcher
    /// before the handler runs.
    /// </summary>
    private void Subscribe<T>(EvraNix.Signals.ISignal<T> signal, Action<EvraNix.Signals.Sample<T>> onSample)
    {
        _subscriptions.Add(signal.Subscribe(sample =>
        {
            // The flag is set before onSample runs, so the watcher still re-renders even if the
            // handler throws.
            Volatile.Write(ref _renderAfterSample, 1);
            onSample(sample);
        }));
    }

    public void Dispose()
    {
        // Only the first call proceeds; later calls return at once.
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
            return;

        // The token is cancelled first so the watcher loop exits, and only then is the source
        // disposed.
        _syncWatchCts.Cancel();
        _syncWatchCts.Dispose();

        foreach (var subscription in _subscriptions)
            subscription.Dispose();
        _subscriptions.Clear();
    }
}

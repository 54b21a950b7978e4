using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using EvraNix.Drawing;
using EvraNix.Signals;
using EvraNix.WeldingMachine.Fronius.CanOpen;

namespace EvraNix.WeldingMachine.Fronius.Ui;

/// <summary>
/// View-model behind the generic Fronius TPS-4000 welder UI — the best-effort counterpart of
/// <see cref="FroniusIWaveViewModel"/> for the 4000-series machines. Wraps a
/// <see cref="FroniusWeldingMachine_TPS4000"/> and exposes raw values for binding.
/// </summary>
public sealed class FroniusTps4000ViewModel : IDisposable, INotifyPropertyChanged
{
    private readonly FroniusWeldingMachine_TPS4000 _welder;
    private int _disposed;

    public event PropertyChangedEventHandler? PropertyChanged;

    public FroniusTps4000ViewModel(FroniusWeldingMachine_TPS4000 welder)
    {
        _welder = welder ?? throw new ArgumentNullException(nameof(welder));

        // Only these five signals trigger a refresh. The setpoint signals (power, arc-length
        // correction, dynamics, burnback) are not subscribed, so their values reach the view on
        // the next refresh caused by one of these.
        Subscribe<FroniusBetriebsart>(_welder.Betriebsart, _ => OnPropertyChanged());
        Subscribe<Amps<float>>(_welder.CurrentSignal, _ => OnPropertyChanged());
        Subscribe<Volts<float>>(_welder.WeldingVoltageSignal, _ => OnPropertyChanged());
        Subscribe<Speed<float>>(_welder.WireFeedSpeedSignal, _ => OnPropertyChanged());
        Subscribe<bool>(_welder.WeldingStartSignal, _ => OnPropertyChanged());
    }

    private void OnPropertyChanged() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));

    /// <summary>The device this view-model wraps.</summary>
    public FroniusWeldingMachine_TPS4000 Welder => _welder;

    /// <summary>The current working mode (synergic standard until the device reports it).</summary>
    public FroniusBetriebsart CurrentMode =>
        _welder.Betriebsart.HasValue ? _welder.Betriebsart.Value : FroniusBetriebsart.StandardSynergic;

    /// <summary>
    /// False while CurrentMode is only the StandardSynergic fallback, so ShowSetpoints also stays
    /// false until the device reports a mode.
    /// </summary>
    public bool HasMode => _welder.Betriebsart.HasValue;

    public bool WeldingOn => _welder.WeldingStartSignal is { HasValue: true } t && t.Value;
    public float? CurrentA => _welder.CurrentSignal.HasValue ? (float)_welder.CurrentSignal.Value : null;
    public float? VoltageV => _welder.WeldingVoltageSignal.HasValue ? (float)_welder.WeldingVoltageSignal.Value : null;
    /// <summary>Wire feed speed in m/min (the device reports it in mm/min).</summary>
    public float? WireFeedMMin => _welder.WireFeedSpeedSignal.HasValue ? (float)_welder.WireFeedSpeedSignal.Value / 1000f : null;

    /// <summary>Selects the working mode — change-driven (skips re-assigning the current mode).</summary>
    public void SetMode(FroniusBetriebsart mode)
    {
        // HasMode is checked first because CurrentMode reports StandardSynergic before the device
        // answers. Without this check, requesting that mode at start-up would be skipped.
        if (HasMode && mode == CurrentMode) return;
        _welder.SetBetriebsart(mode);
        OnPropertyChanged();
    }

    public void SetWeldingStart(bool on)
    {
        _welder.WeldingStart = on;
        OnPropertyChanged();
    }

    // ── Setpoints tab ─────────────────────────────────────────────────────────

    /// <summary>Hide the setpoint editors in modes where they're not participating (parameter intern, CC / CV, TIG).</summary>
    public bool ShowSetpoints => HasMode && CurrentMode is not (FroniusBetriebsart.ParameterIntern or FroniusBetriebsart.CcCv or FroniusBetriebsart.TigWig);

    /// <summary>Inclusive clamp ranges matching the UI spinner min/max (not promised as exact device limits).</summary>
    public const float PowerMin = 0f, PowerMax = 100f, PowerStep = 1f;
    public const float ArcCorrMin = -30f, ArcCorrMax = 30f, ArcCorrStep = 1f;
    /// <summary>
    /// Half-step grid: -5 to 5 in 0.5 steps gives 21 positions.
    /// </summary>
    public const float DynamicsMin = -5f, DynamicsMax = 5f, DynamicsStep = 0.5f;

    /// <summary>
    /// These are doubles because TimeSpan.FromMilliseconds takes a double. Negative values yield a
    /// negative TimeSpan.
    /// </summary>
    public const double BurnbackMinMs = -200, BurnbackMaxMs = 200, BurnbackStepMs = 10;

    /// <summary>Welder operating power, % (50 until the device reports it).</summary>
    public float WeldingPower
    {
        // The 50 fallback is display-only: nothing is written until the setter runs. Input is
        // clamped, e.g. 120 → 100.
        get => _welder.WeldingPower.HasValue ? _welder.WeldingPower.Value : 50f;
        set => _welder.WeldingPower.Set(Math.Clamp(value, PowerMin, PowerMax));
    }

    /// <summary>Arc-length correction, documented ±30 standard % — clamped on the way in.</summary>
    public float ArcLengthCorrection
    {
        get => _welder.ArcLengthCorrection.HasValue ? _welder.ArcLengthCorrection.Value : 0f;
        set => _welder.ArcLengthCorrection.Set(Math.Clamp(value, ArcCorrMin, ArcCorrMax));
    }

    /// <summary>Dynamics, documented ±5 % — clamped on the way in.</summary>
    public float Dynamics
    {
        get => _welder.Dynamics.HasValue ? _welder.Dynamics.Value : 0f;
        set => _welder.Dynamics.Set(Math.Clamp(value, DynamicsMin, DynamicsMax));
    }

    /// <summary>Burnback correction in ms, clamped to ±200 on the way in.</summary>
    public double BurnbackMs
    {
        get => _welder.Burnback.HasValue ? _welder.Burnback.Value.TotalMilliseconds : 0;
        // The value is clamped in ms before conversion, e.g. 350 → 200 ms and -250 → -200 ms.
        set => _welder.Burnback.Set(TimeSpan.FromMilliseconds(Math.Clamp(value, BurnbackMinMs, BurnbackMaxMs)));
    }

    private readonly List<IDisposable> _subscriptions = new();

    private void Subscribe<T>(ISignal<T> signal, Action<Sample<T>> onSample)
        => _subscriptions.Add(signal.Subscribe(onSample));

    public void Dispose()
    {
        // Only the first Dispose call releases the subscriptions; later or concurrent calls return
        // at once.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        foreach (var s in _subscriptions) s.Dispose();
        _subscriptions.Clear();
    }

    /// <summary>Modes a user may request.</summary>
    public static IReadOnlyList<(string Label, FroniusBetriebsart Mode)> SelectableModes { get; } =
    [
        ("Synergic standard", FroniusBetriebsart.StandardSynergic),
        ("Synergic pulsed", FroniusBetriebsart.PulsedSynergic),
        ("Job", FroniusBetriebsart.Job),
        ("Parameter intern", FroniusBetriebsart.ParameterIntern),
        ("Manual", FroniusBetriebsart.Manual),
        ("CC / CV", FroniusBetriebsart.CcCv),
        ("TIG (WIG)", FroniusBetriebsart.TigWig),
        ("CMT", FroniusBetriebsart.Cmt),
    ];
}

/*
 * A Blazor setpoint control that reports new values through ValueChanged from step buttons or a
 * slider, always clamped to Min..Max. A slider drag is buffered in _dragValue and committed on
 * release. While the process is live, a 400 ms hold arms the guard that decides SliderLocked, and
 * a release clamps the gesture's move and disarms it. Dispose cancels any pending hold.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace EvraNix.WeldingMachine.Fronius.Ui.Components;

public partial class TouchSetpoint : IDisposable
{
    private readonly TouchSliderGuard _guard = new();
    private double _dragValue;
    private bool _dragging;
    private CancellationTokenSource? _armCts;
    private const int ArmHoldMs = 400;

    [Parameter, EditorRequired] public string Label { get; set; } = "";
    [Parameter] public string Unit { get; set; } = "";
    [Parameter] public string Register { get; set; } = "";   // hover tooltip only; empty = no tooltip
    [Parameter] public double Value { get; set; }
    [Parameter] public EventCallback<double> ValueChanged { get; set; }
    [Parameter] public double Min { get; set; }
    [Parameter] public double Max { get; set; } = 100;
    [Parameter] public double ButtonStep { get; set; } = 1;
    [Parameter] public double SliderStep { get; set; } = 5;
    [Parameter] public string Format { get; set; } = "0.#";
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool IsSyncing { get; set; }
    /// <summary>The actual welding-process state. Drives the Hold-to-adjust arm overlay.</summary>
    [Parameter] public bool ProcessActive { get; set; }
    /// <summary>Per-gesture clamp applied to a slider move while the process is live.</summary>
    [Parameter] public double MaxLiveDelta { get; set; }

    private bool SliderLocked => _guard.IsLocked(ProcessActive, Disabled);

    protected override void OnParametersSet()
    {
        // When the process stops, any arm is dropped, so the next live phase needs a fresh hold.
        if (!ProcessActive && _guard.IsArmed) _guard.Disarm();
        // Keeps a parent re-render from snapping the slider thumb back mid-drag.
        if (!_dragging) _dragValue = Value;
    }

    private void OnSliderInput(double v) { _dragging = true; _dragValue = v; }

    private Task CommitSlider()
    {
        // A release with no preceding input recommits nothing.
        if (!_dragging) return Task.CompletedTask;
        _dragging = false;
        double v = TouchSliderGuard.ClampGesture(_dragValue, Value, ProcessActive, MaxLiveDelta);
        _guard.Disarm();
        return Commit(v);
    }

    private async Task BeginArm()
    {
        if (!ProcessActive || _guard.IsArmed) return;
        // Cancels an earlier pending hold, so only the latest timer can arm.
        CancelArm();
        var cts = new CancellationTokenSource();
        _armCts = cts;
        try
        {
            // Cancelling the hold before 400 ms ends the wait with an exception that is swallowed,
            // leaving the guard unarmed.
            await Task.Delay(ArmHoldMs, cts.Token);
            _guard.Arm();
            StateHasChanged();
        }
        catch (OperationCanceledException) { }
    }

    private void CancelArm() { _armCts?.Cancel(); _armCts?.Dispose(); _armCts = null; }

    private Task Bump(double delta) => Commit(Value + delta);

    /// <summary>
    /// Bump(1) at Value 99.5 with Max 100 commits 100, not 100.5.
    /// </summary>
    private Task Commit(double v) => ValueChanged.InvokeAsync(Math.Clamp(v, Min, Max));

    public void Dispose() => CancelArm();
}

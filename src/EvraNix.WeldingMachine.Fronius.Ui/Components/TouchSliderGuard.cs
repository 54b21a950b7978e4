namespace EvraNix.WeldingMachine.Fronius.Ui.Components;

/// <summary>
/// The touch-slider contract, one pure place for it: a process-affecting slider is
/// locked while the process is active unless it was armed, is always locked when
/// disabled, and a commit made while the process is active is clamped to a maximum
/// step from the current value. The razor component owns how this is rendered.
/// </summary>
public sealed class TouchSliderGuard
{
    /// <summary>
    /// Changed only through Arm and Disarm; it matters only while the process is active, and never
    /// unlocks a disabled slider.
    /// </summary>
    public bool IsArmed { get; private set; }

    /// <returns>True = the slider is locked (shown at the last known value).</returns>
    public bool IsLocked(bool processActive, bool disabled) =>
        disabled || (processActive && !IsArmed);

    /// <summary>
    /// Arming persists across commits until Disarm is called; nothing here resets it when the
    /// process stops.
    /// </summary>
    public void Arm() => IsArmed = true;
    /// <summary>
    /// After this, an active process locks the slider again.
    /// </summary>
    public void Disarm() => IsArmed = false;

    /// <summary>
    /// Acceptance for a process-affecting slider's commit.
    /// <paramref name="committed"/> is the value the browser reported;
    /// <paramref name="current"/> is where the control stood before this commit.
    /// While the process is active the commit is clamped to
    /// |commit − current| ≤ <paramref name="maxLiveDelta"/>; a commit may be
    /// clamped but never exceed that step. Process inactive, or no positive
    /// limit ⇒ unclamped.
    /// </summary>
    public static double ClampGesture(double committed, double current,
        bool processActive, double maxLiveDelta) =>
        (!processActive || maxLiveDelta <= 0) ? committed
            : Math.Clamp(committed, current - maxLiveDelta, current + maxLiveDelta);
}

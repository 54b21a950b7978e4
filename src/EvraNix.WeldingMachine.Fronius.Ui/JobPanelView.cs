namespace EvraNix.WeldingMachine.Fronius.Ui;

/// <summary>The JOB panel's whole state in one immutable snapshot.</summary>
/// <param name="SyncingJob">The job being selected or probed next, for its tile's progress.</param>
/// <param name="Banner">A scan's summary until dismissed.</param>
/// <param name="ScanWarning">The first failure to save a scan's results.</param>
public sealed record JobPanelView(bool IsScanning, int Done, int Total, int? SyncingJob, string? Banner,
    bool BannerIsWarning, string? ScanWarning)
{
    public static JobPanelView Idle { get; } = new(false, 0, 0, null, null, false, null);
}

/// <summary>How an operator action ended: Ok with no message, Ok with a warning, or an error.</summary>
public sealed record PanelOutcome(bool Ok, string? Message)
{
    public static PanelOutcome Success { get; } = new(true, null);
    public static PanelOutcome Error(string message) => new(false, message);
    public static PanelOutcome Warning(string message) => new(true, message);
}

using RocketWelder.SDK.Devices.Welding;

namespace EvraNix.WeldingMachine.Fronius.Ui;

/// <summary>
/// The JOB selection panel's wording, one place so the razor markup stays small
/// and the texts are testable. Pure functions: no device, no catalog, no UI framework.
/// </summary>
public static class JobProbeTexts
{
    /// <summary>
    /// Shared by Refusal(Disposed) and the controller's ObjectDisposedException paths, so all of
    /// them read the same.
    /// </summary>
    public const string DisposedText = "Device restarted; check the job on the RCU";

    /// <returns>Operator-facing reason for a refused selection or a stopped probe.</returns>
    public static string Refusal(JobProbeStop stop, int job, int maxJob) => stop switch
    {
        JobProbeStop.Completed => "Ready",
        JobProbeStop.ProcessActive => "Arc is on",
        JobProbeStop.WeldingStart => "Welding start is set",
        JobProbeStop.NotInJobMode => "Switch to Job mode",
        JobProbeStop.WelderOffline => "Welder offline",
        JobProbeStop.ScanRunning => "A scan or a pending restore is running",
        JobProbeStop.Busy => "Previous job change still syncing",
        JobProbeStop.JobOutOfRange => $"Job {job} is outside 0–{maxJob}",
        JobProbeStop.Cancelled => "Scan cancelled",
        JobProbeStop.Silent => "Welder did not answer",
        JobProbeStop.SelectedJobChanged => "Job changed on the RCU",
        JobProbeStop.JobChanged => "Job changed by another panel or a program",
        // Name the RCU interlock as the likely cause instead of surfacing the raw reason name.
        JobProbeStop.ReadFailed =>
            $"Welder did not accept job {job}; check that the RCU's parameter control is External",
        JobProbeStop.Disposed => DisposedText,
        _ => stop.ToString()
    };

    /// <summary>The scan screen stays up, with this warning, if results cannot be saved.</summary>
    public static string ScanNotSaved(string reason) => $"Scan results not saved: {reason}";

    /// <summary>The selection is already applied, but keep the warning visible.</summary>
    public static string NotSaved(string reason) => $"Not saved: {reason}";

    /// <summary>
    /// Summary line after a scan: how many jobs were probed, why the scan stopped and
    /// whether the original job was restored. A missing end job reads "unknown".
    /// </summary>
    public static string ScanEnd(JobScanResult r, int failedJob, int maxJob)
    {
        // A null JobAtEnd reads "unknown" in the "welder on job" texts.
        var onJob = r.JobAtEnd?.ToString() ?? "unknown";
        var probed = r.Results.Count;
        // "1 job probed" but "0 jobs probed" and "3 jobs probed".
        var probedPhrase = probed == 1 ? "1 job probed" : $"{probed} jobs probed";
        // Only Completed and Cancelled name the OriginalJob restore outcome. ReadFailed adds
        // "restored" only when it happened. Silent and WelderOffline always say a restore is still
        // pending, whatever Restored holds. Other reasons fall back to Refusal: Busy gives
        // "Previous job change still syncing".
        return r.StoppedBy switch
        {
            JobProbeStop.Completed =>
                r.Restored
                    ? $"Scan complete: {probedPhrase}; job {r.OriginalJob} restored"
                    : $"Scan complete: {probedPhrase}; job {r.OriginalJob} not restored, welder on job {onJob}",
            JobProbeStop.Cancelled =>
                r.Restored
                    ? $"Scan cancelled: {probedPhrase}; job {r.OriginalJob} restored"
                    : $"Scan cancelled: {probedPhrase}; job {r.OriginalJob} not restored, welder on job {onJob}",
            JobProbeStop.ProcessActive =>
                $"Scan aborted: arc on — welder left on job {onJob}",
            JobProbeStop.WeldingStart =>
                $"Scan aborted: welding start set — welder left on job {onJob}",
            JobProbeStop.NotInJobMode or JobProbeStop.SelectedJobChanged or JobProbeStop.JobChanged =>
                $"Job changed to {onJob} during the scan; not restored",
            JobProbeStop.ReadFailed =>
                $"{Refusal(JobProbeStop.ReadFailed, failedJob, maxJob)}" +
                (r.Restored ? $"; job {r.OriginalJob} restored" : ""),
            JobProbeStop.Silent or JobProbeStop.WelderOffline =>
                $"{Refusal(r.StoppedBy, failedJob, maxJob)} — job {r.OriginalJob} will be restored " +
                "if nothing else changes; check the RCU",
            _ => Refusal(r.StoppedBy, failedJob, maxJob),
        };
    }

    /// <summary>True unless the scan completed or was cancelled AND the original job
    /// was restored.</summary>
    public static bool ScanEndIsWarning(JobScanResult r) =>
        r.StoppedBy is not (JobProbeStop.Completed or JobProbeStop.Cancelled) || !r.Restored;
}

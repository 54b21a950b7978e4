using System.Collections.Immutable;
using RocketWelder.SDK.Devices.Welding;

namespace EvraNix.WeldingMachine.Fronius.Ui;

/// <summary>
/// The JOB panel's presenter: selection, the per-group catalog refresh, and scans.
/// One per welder, owned by the hosting card.
/// </summary>
/// <remarks>
/// A selection and a scan are not allowed to overlap on one welder: a selection is
/// refused while a probe or scan is running (JobProbeStop.ScanRunning), and a second
/// scan is refused while one is running.
///
/// Identity comes from the host's injected <see cref="IWeldingJobCatalog"/>, resolved
/// once from DI (<see cref="WeldingJobCatalogLookup.Resolve"/>). This controller reports
/// every successful probe into that same instance.
/// </remarks>
public sealed class JobPanelController : IDisposable
{
    /// <summary>
    /// Never disposed here: the welder outlives this controller.
    /// </summary>
    private readonly FroniusWeldingMachine_TPS5000 _welder;
    // Guarded by _gate: a running scan's cancellation source.
    private CancellationTokenSource? _scanCts;
    /// <summary>
    /// An int rather than a bool so that Dispose can claim it with Interlocked.Exchange.
    /// </summary>
    private int _disposed;

    // Guards scan admission, _scanCts and _session; the probe itself runs
    // OUTSIDE the lock so the UI stays responsive for the seconds a probe takes.
    private readonly Lock _gate = new();

    // Records probed in this session, keyed by job number. Guarded by _gate.
    private readonly Dictionary<int, WeldingJobProbeRecord> _session = new();

    /// <summary>Everything the UI reads lives in ONE immutable snapshot; a render
    /// reads View once and all its labels agree.</summary>
    private JobPanelView _view = JobPanelView.Idle;

    /// <param name="catalog">
    /// May be null: every selection still refuses on the machine's own state —
    /// job out of range, welder offline, process active, probe or scan in flight —
    /// and then only WRITES the job number. With a catalog the selection probes the
    /// job and records the result. Scanning needs a catalog.
    /// </param>
    public JobPanelController(
        FroniusWeldingMachine_TPS5000 welder,
        IWeldingJobCatalog? catalog)
    {
        _welder = welder ?? throw new ArgumentNullException(nameof(welder));
        Catalog = catalog;
    }

    public IWeldingJobCatalog? Catalog { get; }
    public FroniusWeldingMachine_TPS5000 Welder => _welder;

    /// <summary>"Something changed for this controller": the screen's one refresh
    /// hook over selection, probe and scan state together. May fire from any thread;
    /// a subscriber re-renders on its own dispatcher.</summary>
    public event Action? Changed;

    /// <summary>The whole "now" state the panel binds to, in one read.</summary>
    public JobPanelView View => Volatile.Read(ref _view);

    /// <summary>The job number being synced, for the panel's per-row progress.</summary>
    public int? SyncingJob => View.SyncingJob;
    /// <summary>
    /// Each of these properties reads View on its own, so two of them can come from different
    /// snapshots. A render that needs labels that agree reads View once.
    /// </summary>
    public bool IsScanning => View.IsScanning;
    public int ScanDone => View.Done;
    public int ScanTotal => View.Total;
    public string? Banner => View.Banner;
    public bool BannerIsWarning => View.BannerIsWarning;
    public string? ScanWarning => View.ScanWarning;

    /// <summary>
    /// The dismiss (x) of the persistent banner. Clears the banner AND the
    /// scan-persistence warning.
    /// </summary>
    public void ClearBanner()
    {
        // The banner and the scan warning are cleared in one swap, so no render shows only one of
        // them gone.
        Update(static v => v with { Banner = null, ScanWarning = null });
        Raise();
    }

    /// <summary>
    /// ImmutableInterlocked.Update can run the delegate again when another writer wins the swap.
    /// Every change passed here must therefore be free of side effects.
    /// </summary>
    private void Update(Func<JobPanelView, JobPanelView> change) =>
        ImmutableInterlocked.Update(ref _view, change);

    /// <summary>
    /// The panel's rows for one group: the catalog's entries for this welder.
    /// Empty without a catalog (nothing to read entries from). Entries this session
    /// just probed are overlaid so the panel shows them before the background record
    /// write lands.
    /// </summary>
    public IReadOnlyList<WeldingJobEntry> Jobs(int group)
    {
        // No catalog means no stored rows and nothing to overlay.
        if (Catalog is null) return Array.Empty<WeldingJobEntry>();
        var stored = Catalog.Jobs(_welder.Id, group);
        lock (_gate)
        {
            // Nothing has been probed this session, so the catalog's list goes out unchanged.
            if (_session.Count == 0) return stored;
            // A session probe replaces the stored one only when it is strictly newer. A stored
            // probe with the same ProbedAt is kept. The result is copied while the lock is held,
            // so a scan adding records cannot change it under the caller.
            return stored.Select(e => _session.TryGetValue(e.JobNumber, out var probed)
                    && (e.LastProbe is null || e.LastProbe.ProbedAt < probed.ProbedAt)
                ? e with { LastProbe = probed }
                : e).ToArray();
        }
    }

    /// <summary>Select one job.</summary>
    public async Task<PanelOutcome> SelectJobAsync(int jobNumber, CancellationToken ct = default)
    {
        var max = _welder.MaxSelectableJob;
        if (jobNumber < 0 || jobNumber > max)
        {
            return PanelOutcome.Error(JobProbeTexts.Refusal(JobProbeStop.JobOutOfRange, jobNumber, max));
        }
        if (!_welder.IsOnline)
        {
            return PanelOutcome.Error(JobProbeTexts.Refusal(JobProbeStop.WelderOffline, jobNumber, max));
        }
        var processActive = _welder.ProcessActiveSignal;
        // A welder without a process-active signal gives null here, and that counts as "arc off".
        if (processActive is not null && processActive.HasValue && processActive.Value)
        {
            return PanelOutcome.Error(JobProbeTexts.Refusal(JobProbeStop.ProcessActive, jobNumber, max));
        }
        // This check runs before any state changes, so a refused selection never sets SyncingJob.
        if (_welder.IsProbing || IsScanning)
        {
            return PanelOutcome.Error(JobProbeTexts.Refusal(JobProbeStop.ScanRunning, jobNumber, max));
        }
        if (Catalog is null)
        {
            // Without a catalog the job is only written. There is no probe, no SyncingJob and
            // nothing is remembered.
            _welder.JobNumberSignal.Set(jobNumber);
            return PanelOutcome.Success;
        }
        // Set before the probe so the row shows progress. The finally below clears it on every
        // path, including exceptions that are not caught here.
        Update(v => v with { SyncingJob = jobNumber });
        Raise();
        WeldingJobProbeRecord result;
        try
        {
            // Refusal, cancellation and disposal become error outcomes. Any other exception still
            // propagates, after the finally has cleared SyncingJob.
            result = await _welder.ProbeJobAsync(jobNumber, ct).ConfigureAwait(false);
        }
        catch (JobProbeRefusedException ex)
        {
            return PanelOutcome.Error(JobProbeTexts.Refusal(ex.Reason, jobNumber, max));
        }
        catch (OperationCanceledException)
        {
            return PanelOutcome.Error(JobProbeTexts.Refusal(JobProbeStop.Cancelled, jobNumber, max));
        }
        catch (ObjectDisposedException)
        {
            return PanelOutcome.Error(JobProbeTexts.DisposedText);
        }
        finally
        {
            Update(v => v with { SyncingJob = null });
            Raise();
        }
        // Remembered before the catalog write, so Jobs shows the probe even if that write fails or
        // has not finished.
        Remember(result);
        try
        {
            // The job is already selected on the welder by now, so a failed save is only a
            // Warning. A cancellation still propagates. The finally raises so the panel re-reads
            // Jobs.
            await Catalog.RecordProbesAsync(_welder.Id, [result], ct).ConfigureAwait(false);
            return PanelOutcome.Success;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return PanelOutcome.Warning(JobProbeTexts.NotSaved(ex.Message));
        }
        finally { Raise(); }
    }

    /// <summary>
    /// Scan one group (the ten jobs it owns, clamped at the machine's limit).
    /// </summary>
    public Task<JobScanResult> ScanGroupAsync(int group) =>
        ScanAsync(group * 10, Math.Min((group * 10) + 9, _welder.MaxSelectableJob));

    /// <summary>Scan every selectable job (jobs 0..MaxSelectableJob).</summary>
    public Task<JobScanResult> ScanAllAsync() => ScanAsync(0, _welder.MaxSelectableJob);

    /// <summary>
    /// One probe per job across INCLUSIVE [<paramref name="first"/>,<paramref name="last"/>];
    /// results reach the catalog in batches written on one serialized chain
    /// (<see cref="ScanRecorder"/>). Returns null when a scan is already running.
    /// </summary>
    public async Task<JobScanResult> ScanAsync(int first, int last)
    {
        var catalog = Catalog ?? throw new InvalidOperationException(
            "Scanning needs the host's job catalog.");
        var max = _welder.MaxSelectableJob;
        // Both ends count: first 4, last 6 gives a total of 3.
        var total = last - first + 1;
        // Check-and-admit for busy AND cancel source atomically: publishing
        // IsScanning before _scanCts would let a cancel press land in the gap and
        // cancel nothing.
        CancellationTokenSource cts;
        lock (_gate)
        {
            // Read under _gate, so two concurrent calls cannot both pass this check.
            if (View.IsScanning)
            {
                Update(v => v with
                {
                    Banner = JobProbeTexts.Refusal(JobProbeStop.ScanRunning, first, max),
                    BannerIsWarning = true,
                });
                Raise();
                return null!;
            }
            cts = _scanCts = new CancellationTokenSource();
            // A fresh scan clears the previous scan's summary and persistence warning.
            Update(_ => new JobPanelView(IsScanning: true, Done: 0, Total: total,
                SyncingJob: first, Banner: null, BannerIsWarning: false, ScanWarning: null));
        }
        Raise();
        // First save failure wins: later per-batch failures add nothing.
        var recorder = new ScanRecorder(batch => catalog.RecordProbesAsync(_welder.Id, batch),
            onWarning: warning =>
            {
                Update(v => v with { ScanWarning = warning });
                Raise();
            });
        var progress = new SyncProgress(r =>
        {
            recorder.Add(r);   // batched, serialized persistence off the reporter
            Remember(r);
            // Next job to check, for the per-row syncing indicator
            // (nulled when the last job of the range finishes).
            var next = r.JobNumber >= last ? (int?)null : r.JobNumber + 1;
            // Done counts every reported record. SyncingJob moves to the next job, or to null
            // after `last`.
            Update(v => v with { Done = v.Done + 1, SyncingJob = next });
            Raise();
        });
        JobScanResult? result = null;
        (string Text, bool IsWarning) end;
        int failedJob;
        try
        {
            result = await _welder.ScanJobsAsync(first, last, progress, cts.Token)
                .ConfigureAwait(false);
            // The job after the last reported one. Results ending at 14 give 15; no results give
            // `first`. Only the ReadFailed, Silent/offline and fallback summaries show it.
            failedJob = result.Results.Count > 0 ? result.Results[^1].JobNumber + 1 : first;
            end = (JobProbeTexts.ScanEnd(result, failedJob, max),
                   JobProbeTexts.ScanEndIsWarning(result));
        }
        catch (JobProbeRefusedException ex)
        {
            end = (JobProbeTexts.Refusal(ex.Reason, first, max), true);
        }
        catch (ObjectDisposedException)
        {
            end = (JobProbeTexts.DisposedText, true);
        }
        catch
        {
            // Same teardown as a normal end: batches are drained and IsScanning is cleared, so a
            // failing scan never leaves the panel stuck scanning. The banner is left as it was.
            await EndScanAsync(recorder, cts, end: null).ConfigureAwait(false);
            throw;
        }
        await EndScanAsync(recorder, cts, end).ConfigureAwait(false);
        return result;
    }

    // Drain first, THEN flip IsScanning: scan-complete means every queued batch has
    // been persisted.
    // `end == null` = exception path: same teardown, summary untouched.
    private async Task EndScanAsync(ScanRecorder recorder, CancellationTokenSource cts,
        (string Text, bool IsWarning)? end)
    {
        // ScanRecorder catches save failures inside its chain, so this await does not throw for
        // them. They arrive as ScanWarning instead.
        await recorder.CompleteAsync().ConfigureAwait(false);
        lock (_gate)
        {
            // Nulled under the same lock CancelScan takes, before cts.Dispose. A cancel press then
            // sees either the live source or null.
            _scanCts = null;
            Update(v => end is { } e
                ? v with { IsScanning = false, SyncingJob = null, Banner = e.Text, BannerIsWarning = e.IsWarning }
                : v with { IsScanning = false, SyncingJob = null });   // exception path: cleanup only, banner untouched
        }
        cts.Dispose();
        Raise();
    }

    /// <summary>Cancel an in-flight scan (its summary shows the outcome). No-op when
    /// nothing is running.</summary>
    public void CancelScan()
    {
        lock (_gate)
        {
            try { _scanCts?.Cancel(); }
            // Raced with the scan's teardown — a no-op by definition (the scan already ended).
            catch (ObjectDisposedException) { }
        }
    }

    private void Remember(WeldingJobProbeRecord r)
    {
        // A later probe of the same job replaces the earlier one.
        lock (_gate) _session[r.JobNumber] = r;
    }

    /// <summary>
    /// Stops raising <see cref="Changed"/>, unhooks subscribers and cancels a
    /// running scan.
    /// </summary>
    public void Dispose()
    {
        // Only the first call runs. Later calls return at once.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        // Deliberately NOT disposing the welder: it outlives the screen.
        Changed = null;        // the cancel below must not raise into a detached tree
        // The scan still runs its own teardown. Raise is already muted, so that teardown raises
        // nothing.
        CancelScan();
    }

    // A subscriber's exception on the thread driving this must not
    // take the host down.
    private void Raise()
    {
        // After Dispose no Changed fires, even from a scan that is still ending.
        if (Volatile.Read(ref _disposed) != 0) return;
        try { Changed?.Invoke(); }
        catch { }        // the snapshot is already updated
    }

    /// <summary>
    /// The scan's per-job reporter: runs the handler synchronously on the
    /// reporting thread, without posting to a synchronization context.
    /// </summary>
    private sealed class SyncProgress(Action<WeldingJobProbeRecord> onRecord)
        : IProgress<WeldingJobProbeRecord>
    {
        /// <summary>
        /// The handler runs on whatever thread the welder reports from. ScanRecorder moves the
        /// writes off that thread.
        /// </summary>
        public void Report(WeldingJobProbeRecord value) => onRecord(value);
    }
}

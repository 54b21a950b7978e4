using RocketWelder.SDK.Devices.Welding;

namespace EvraNix.WeldingMachine.Fronius;

/// <summary>
/// Job probing: a probe selects a job, waits for the welder's read-back of it and reads the job's values;
/// the job stays selected. A scan probes a range and then puts the original job back where it can.
/// </summary>
public sealed partial class FroniusWeldingMachine_TPS5000
{
    private bool _probing;               // a probe or scan runs; guarded by _gate
    private bool _jobWrittenByOther;     // an operator wrote the job number while probing; guarded by _gate
    private int? _restoreJob;            // waits for the welder to answer again; guarded by _gate

    /// <summary>True during a probe, a scan and a pending restore.</summary>
    public bool IsProbing
    {
        get { lock (_gate) return _probing || _restoreJob is not null; }
    }

    /// <summary>The first reason a probe would be refused now; None when it would run.</summary>
    public JobProbeStop ProbeBlocker
    {
        get
        {
            var stop = Interlock();
            return stop != JobProbeStop.None ? stop
                : IsProbing ? JobProbeStop.ScanRunning
                : IsSyncing(FroniusSetpointId.JobNumber) ? JobProbeStop.Busy
                : JobProbeStop.None;
        }
    }

    private JobProbeStop Interlock() =>
        !IsOnline ? JobProbeStop.WelderOffline
        : On(ProcessActiveSignal) ? JobProbeStop.ProcessActive
        : On(WeldingStartSignal) ? JobProbeStop.WeldingStart
        : ConfirmedMode != WeldingMode.Job ? JobProbeStop.NotInJobMode
        : JobProbeStop.None;

    private void OnJobWritten(int job)
    {
        lock (_gate) _jobWrittenByOther |= _probing;
        Command(FroniusSetpointId.JobNumber, JobRegister, job);
    }

    /// <summary>Selects <paramref name="job"/> and reads it.</summary>
    /// <exception cref="JobProbeRefusedException">Refused, or the welder did not take the job.</exception>
    public async Task<WeldingJobProbeRecord> ProbeJobAsync(int job, CancellationToken ct = default)
    {
        Admit(job, job);
        try
        {
            var (record, stop) = await ProbeCoreAsync(job, ct).ConfigureAwait(false);
            return record ?? throw new JobProbeRefusedException(stop);
        }
        finally
        {
            lock (_gate) _probing = false;
        }
    }

    /// <summary>Probes each job of the inclusive range in turn, reporting each record.</summary>
    /// <exception cref="JobProbeRefusedException">Refused before the first probe.</exception>
    public async Task<JobScanResult> ScanJobsAsync(int first, int last, IProgress<WeldingJobProbeRecord> progress,
        CancellationToken ct = default)
    {
        Admit(first, last);
        try
        {
            var original = _confirmedJob ?? JobNumberSignal.Value;
            var results = new List<WeldingJobProbeRecord>();
            var stop = JobProbeStop.Completed;
            for (var job = first; job <= last && stop == JobProbeStop.Completed; job++)
            {
                var onJob = results.Count == 0 ? original : results[^1].JobNumber;
                var blocker = ct.IsCancellationRequested ? JobProbeStop.Cancelled : Interlock();
                lock (_gate)
                {
                    if (blocker == JobProbeStop.None && _jobWrittenByOther) blocker = JobProbeStop.JobChanged;
                }
                if (blocker == JobProbeStop.None && _confirmedJob != onJob) blocker = JobProbeStop.SelectedJobChanged;
                if (blocker != JobProbeStop.None)
                {
                    stop = blocker;
                    break;
                }
                try
                {
                    var (record, probeStop) = await ProbeCoreAsync(job, ct).ConfigureAwait(false);
                    if (record is null)
                    {
                        stop = probeStop;
                        break;
                    }
                    results.Add(record);
                    progress.Report(record);
                }
                catch (OperationCanceledException)
                {
                    stop = JobProbeStop.Cancelled;
                }
            }
            var restored = stop is JobProbeStop.Completed or JobProbeStop.Cancelled or JobProbeStop.ReadFailed
                           or JobProbeStop.Silent or JobProbeStop.WelderOffline
                && await RestoreAsync(original).ConfigureAwait(false);
            return new JobScanResult(results, stop, original, restored, IsOnline ? _confirmedJob : null);
        }
        finally
        {
            lock (_gate) _probing = false;
        }
    }

    private void Admit(int first, int last)
    {
        ObjectDisposedException.ThrowIf(IsDisposed, this);
        lock (_gate)
        {
            var stop = ProbeBlocker;
            if (stop == JobProbeStop.None && (first < 0 || last > MaxSelectableJob || first > last))
                stop = JobProbeStop.JobOutOfRange;
            if (stop != JobProbeStop.None) throw new JobProbeRefusedException(stop);
            _probing = true;
            _jobWrittenByOther = false;
        }
    }

    private async Task<(WeldingJobProbeRecord? Record, JobProbeStop Stop)> ProbeCoreAsync(int job, CancellationToken ct)
    {
        var stop = await SelectAsync(job, ct).ConfigureAwait(false);
        if (stop != JobProbeStop.None) return (null, stop);
        try
        {
            var slot = ReadNow(JobSlotRegister) ?? 0;
            var snapshot = new WeldingJobSnapshot((slot & 1) != 0, ReadNow(TargetCurrentRegister) / 10f,
                ReadNow(JobWireFeedRegister) / 1000f, ERangeRefused ? null : ReadNow(SheetThicknessRegister) / 10f,
                (slot & 2) != 0);
            return (new WeldingJobProbeRecord(job, DateTimeOffset.UtcNow, snapshot), JobProbeStop.None);
        }
        catch (NoAnswerException)
        {
            return (null, JobProbeStop.Silent);
        }
    }

    /// <summary>Selects the job and waits for the welder's read-back of it.</summary>
    private async Task<JobProbeStop> SelectAsync(int job, CancellationToken ct)
    {
        Select(job);
        while (IsSyncing(FroniusSetpointId.JobNumber))
        {
            ObjectDisposedException.ThrowIf(IsDisposed, this);
            if (!IsOnline) return JobProbeStop.Silent;
            await Task.Delay(PollInterval, ct).ConfigureAwait(false);
        }
        return _confirmedJob == job ? JobProbeStop.None : JobProbeStop.ReadFailed;
    }

    /// <summary>Commands the job, not as an operator's write.</summary>
    private void Select(int job)
    {
        JobNumberSignal.Publish(job);
        Command(FroniusSetpointId.JobNumber, JobRegister, job);
    }

    /// <returns>True when the welder is back on <paramref name="job"/>; where it does not answer, the
    /// restore stays pending until it does.</returns>
    private async Task<bool> RestoreAsync(int job)
    {
        var stop = IsOnline ? await SelectAsync(job, CancellationToken.None).ConfigureAwait(false) : JobProbeStop.Silent;
        if (stop == JobProbeStop.Silent)
        {
            Select(job);
            lock (_gate) _restoreJob = job;
        }
        return stop == JobProbeStop.None;
    }

    protected override void AfterExchange()
    {
        lock (_gate)
        {
            if (_restoreJob is not null && !_pending.ContainsKey(FroniusSetpointId.JobNumber)) _restoreJob = null;
        }
    }
}

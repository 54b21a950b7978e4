using EvraNix.WeldingMachine.Fronius.StandIns;
using RocketWelder.SDK.Abstractions;
using RocketWelder.SDK.Devices.Welding;
using static EvraNix.WeldingMachine.Fronius.Tests.Wait;
using T = EvraNix.WeldingMachine.Fronius.FroniusWeldingMachine_TPS5000;

namespace EvraNix.WeldingMachine.Fronius.Tests;

public sealed class ProbeTests : Tps5000Rig
{
    /// <summary>
    /// Runs a scan of jobs 0 to 9 and passes each reported record to onRecord, together with the
    /// scan's token source. This lets a test cancel the scan or change the welder from inside the
    /// progress callback.
    /// </summary>
    private async Task<JobScanResult> Scan(Action<WeldingJobProbeRecord, CancellationTokenSource> onRecord)
    {
        using var cts = new CancellationTokenSource();
        return await Driver.ScanJobsAsync(0, 9, new Progress(r => onRecord(r, cts)), cts.Token);
    }

    /// <summary>
    /// Report calls the action directly, unlike System.Progress&lt;T&gt;, which may post to a
    /// captured synchronization context.
    /// </summary>
    private sealed class Progress(Action<WeldingJobProbeRecord> report) : IProgress<WeldingJobProbeRecord>
    {
        public void Report(WeldingJobProbeRecord value) => report(value);
    }

    [Fact]
    public async Task A_probe_reads_a_stored_job_and_an_empty_slot_and_leaves_the_job_selected()
    {
        await InJobModeOnJob1();
        var stored = await Driver.ProbeJobAsync(5);
        Assert.Equal(5, stored.JobNumber);
        Assert.True(stored.Snapshot.HasJob);
        Assert.True(stored.Snapshot.Experimental);
        Assert.True(stored.Snapshot.CurrentA > 0);
        Assert.Null(stored.Snapshot.SheetThicknessMm);   // the E-range is refused
        var empty = await Driver.ProbeJobAsync(6);
        Assert.False(empty.Snapshot.HasJob);
        Assert.Equal(6, Driver.JobNumberSignal.Value);
        Assert.Equal(6, Welder.Received(T.JobRegister));
        Assert.False(Driver.IsProbing);
    }

    [Fact]
    public async Task A_probe_is_refused_for_each_interlock()
    {
        // Probes job 3 unless a job is given, and checks the reason carried by the refusal
        // exception.
        async Task Refused(JobProbeStop reason, int job = 3) =>
            Assert.Equal(reason, (await Assert.ThrowsAsync<JobProbeRefusedException>(() => Driver.ProbeJobAsync(job))).Reason);

        await Until(() => Driver.ConfirmedMode == WeldingMode.Synergic);
        await Refused(JobProbeStop.NotInJobMode);
        await InJobModeOnJob1();
        await Refused(JobProbeStop.JobOutOfRange, Tps5000Welder.MaxJob + 1);
        Driver.WeldingStart = true;
        // WeldingStart is refused before any arc comes up. Once robot ready is set as well, the
        // arc comes up and the reason becomes ProcessActive.
        await Refused(JobProbeStop.WeldingStart);
        Driver.RobotReadySignal.Set(true);
        await Until(() => Driver.ProcessActiveSignal.Value);
        await Refused(JobProbeStop.ProcessActive);
        Driver.WeldingStart = false;
        // The test waits until no interlock remains before it starts a scan, so the next refusal
        // can only be ScanRunning.
        await Until(() => Driver.ProbeBlocker == JobProbeStop.None);
        using var cts = new CancellationTokenSource();
        var scan = Driver.ScanJobsAsync(0, 9, new Progress(_ => { }), cts.Token);
        await Refused(JobProbeStop.ScanRunning);
        cts.Cancel();
        await scan;
        Welder.Answering = false;
        await Until(() => !Driver.IsOnline);
        await Refused(JobProbeStop.WelderOffline);
    }

    [Fact]
    public async Task A_completed_scan_restores_the_original_job()
    {
        await InJobModeOnJob1();
        var reported = new List<int>();
        var result = await Scan((r, _) => reported.Add(r.JobNumber));
        Assert.Equal(JobProbeStop.Completed, result.StoppedBy);
        // Every job from 0 to 9 is reported in order, empty slots included.
        Assert.Equal(Enumerable.Range(0, 10), reported);
        Assert.Equal([1, 2, 3, 4, 5, 7], result.Results.Where(r => r.Snapshot.HasJob).Select(r => r.JobNumber));
        Assert.True(result.Restored);
        Assert.Equal(1, result.JobAtEnd);
        Assert.Equal(1, Welder.Received(T.JobRegister));
    }

    [Fact]
    public async Task A_cancelled_scan_stops_and_restores()
    {
        await InJobModeOnJob1();
        // Cancelling while job 2 is reported leaves records for jobs 0, 1 and 2, three in all.
        var result = await Scan((r, cts) => { if (r.JobNumber == 2) cts.Cancel(); });
        Assert.Equal(JobProbeStop.Cancelled, result.StoppedBy);
        Assert.Equal(3, result.Results.Count);
        Assert.True(result.Restored);
        Assert.Equal(1, result.JobAtEnd);
    }

    [Fact]
    public async Task Welding_start_mid_scan_stops_it_without_restoring()
    {
        await InJobModeOnJob1();
        Driver.RobotReadySignal.Set(true);
        // Welding start at job 3 stops the scan with no restore, so the welder keeps job 3 while
        // the arc comes up.
        var result = await Scan((r, _) => { if (r.JobNumber == 3) Driver.WeldingStart = true; });
        Assert.Equal(JobProbeStop.WeldingStart, result.StoppedBy);
        Assert.False(result.Restored);
        Assert.Equal(3, result.JobAtEnd);
        await Until(() => Driver.ProcessActiveSignal.Value);
        Assert.Equal(3, Welder.Received(T.JobRegister));
    }

    [Fact]
    public async Task A_silent_welder_leaves_a_restore_pending_until_it_answers_again()
    {
        await InJobModeOnJob1();
        var result = await Scan((r, _) => { if (r.JobNumber == 4) Welder.Answering = false; });
        // Either stop reason is accepted, because the scan may first see a read that gets no
        // answer, or see the driver already offline.
        Assert.Contains(result.StoppedBy, new[] { JobProbeStop.Silent, JobProbeStop.WelderOffline });
        Assert.False(result.Restored);
        Assert.Null(result.JobAtEnd);
        // The restore is still pending: the driver counts as probing and blocks further probes as
        // offline.
        Assert.True(Driver.IsProbing);
        Assert.Equal(JobProbeStop.WelderOffline, Driver.ProbeBlocker);
        Welder.Answering = true;
        // Once the welder answers again, the pending restore is written and job 1 comes back on
        // both the welder and the driver.
        await Until(() => !Driver.IsProbing);
        Assert.Equal(1, Welder.Received(T.JobRegister));
        await Until(() => Driver.JobNumberSignal.Value == 1 && Driver.ProbeBlocker == JobProbeStop.None);
    }
}

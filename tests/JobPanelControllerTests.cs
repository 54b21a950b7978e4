using EvraNix.WeldingMachine.Fronius.StandIns;
using EvraNix.WeldingMachine.Fronius.Ui;
using RocketWelder.SDK.Abstractions;
using RocketWelder.SDK.Devices.Welding;
using static EvraNix.WeldingMachine.Fronius.Tests.Wait;
using T = EvraNix.WeldingMachine.Fronius.FroniusWeldingMachine_TPS5000;

namespace EvraNix.WeldingMachine.Fronius.Tests;

public sealed class JobPanelControllerTests : Tps5000Rig
{
    private readonly InMemoryWeldingJobCatalog _catalog = new();

    [Fact]
    public async Task A_selection_is_refused_out_of_range_offline_with_the_arc_on_and_while_scanning()
    {
        using var controller = new JobPanelController(Driver, _catalog);
        await InJobModeOnJob1();
        Assert.Equal(PanelOutcome.Error("Job 150 is outside 0–149"), await controller.SelectJobAsync(150));

        var scan = controller.ScanGroupAsync(0);
        Assert.Equal(PanelOutcome.Error("A scan or a pending restore is running"), await controller.SelectJobAsync(3));
        // Cancelling and awaiting the scan ends it, so the arc refusal below does not come from
        // the scan.
        controller.CancelScan();
        await scan;

        Driver.RobotReadySignal.Set(true);
        Driver.WeldingStart = true;
        await Until(() => Driver.ProcessActiveSignal.Value);
        Assert.Equal(PanelOutcome.Error("Arc is on"), await controller.SelectJobAsync(3));

        Welder.Answering = false;
        await Until(() => !Driver.IsOnline);
        // The offline case comes last, because the welder is left silent from here to the end of
        // the test.
        Assert.Equal(PanelOutcome.Error("Welder offline"), await controller.SelectJobAsync(3));
        // None of the refused selections reached the catalog: job 3 has no probe.
        Assert.Null(_catalog.Job(Id, 3).LastProbe);
    }

    [Fact]
    public async Task A_selection_probes_the_job_and_records_it_into_the_catalog()
    {
        using var controller = new JobPanelController(Driver, _catalog);
        await InJobModeOnJob1();
        Assert.Equal(PanelOutcome.Success, await controller.SelectJobAsync(5));
        Assert.Equal(5, Driver.JobNumberSignal.Value);
        Assert.True(_catalog.Job(Id, 5).LastProbe?.Snapshot.Experimental);
        // Group 0 now counts one stored job, the one just probed.
        Assert.Equal(1, _catalog.Groups(Id)[0].StoredJobs);
        Assert.Null(controller.SyncingJob);
    }

    [Fact]
    public async Task Without_a_catalog_a_selection_only_writes_the_job_number()
    {
        using var controller = new JobPanelController(Driver, null);
        await Until(() => Driver.IsOnline && Driver.MaxSelectableJob > 0);
        Assert.Equal(PanelOutcome.Success, await controller.SelectJobAsync(3));
        Assert.False(Driver.IsProbing);
        // With no catalog there is no probe, so the test only waits for the job register write.
        await Until(() => Welder.Received(T.JobRegister) == 3);
    }

    [Fact]
    public async Task A_scan_ends_with_its_summary_and_records_every_job()
    {
        using var controller = new JobPanelController(Driver, _catalog);
        await InJobModeOnJob1();
        var result = await controller.ScanGroupAsync(0);
        Assert.Equal(JobProbeStop.Completed, result.StoppedBy);
        // The scan probes ten jobs, 0 to 9, and restores job 1.
        Assert.Equal(new JobPanelView(false, 10, 10, null, "Scan complete: 10 jobs probed; job 1 restored", false, null),
            controller.View);
        Assert.Equal(6, _catalog.Groups(Id)[0].StoredJobs);
        controller.ClearBanner();
        Assert.Null(controller.Banner);
    }

    [Fact]
    public async Task A_scan_whose_results_are_not_saved_shows_the_persistence_warning()
    {
        using var controller = new JobPanelController(Driver, new ReadOnlyCatalog(_catalog));
        await InJobModeOnJob1();
        await controller.ScanGroupAsync(0);
        // The unsaved results show as ScanWarning, while the banner itself is not flagged as a
        // warning.
        Assert.Equal("Scan results not saved: catalog is read-only", controller.ScanWarning);
        Assert.False(controller.BannerIsWarning);
    }
}

using EvraNix.WeldingMachine.Fronius.StandIns;
using EvraNix.WeldingMachine.Fronius.Ui;
using RocketWelder.SDK.Abstractions;
using RocketWelder.SDK.Devices.Welding;
using static EvraNix.WeldingMachine.Fronius.Tests.Wait;
using T = EvraNix.WeldingMachine.Fronius.FroniusWeldingMachine_TPS5000;

namespace EvraNix.WeldingMachine.Fronius.Tests;

public sealed class JobPanelControllerTests : IDisposable
{
    private static readonly DeviceId Id = new("tps5000");
    private readonly Tps5000Welder _welder = new();
    private readonly T _driver;
    private readonly InMemoryWeldingJobCatalog _catalog = new();

    public JobPanelControllerTests() => _driver = new T(Id, _welder);

    public void Dispose()
    {
        _driver.Dispose();
        _welder.Dispose();
    }

    private async Task InJobMode()
    {
        _driver.ModeSignal.Set(WeldingMode.Job);
        await Until(() => _driver.ProbeBlocker == JobProbeStop.None && _driver.JobNumberSignal.Value == 1);
    }

    [Fact]
    public async Task A_selection_is_refused_out_of_range_offline_with_the_arc_on_and_while_scanning()
    {
        using var controller = new JobPanelController(_driver, _catalog);
        await InJobMode();
        Assert.Equal(PanelOutcome.Error("Job 150 is outside 0–149"), await controller.SelectJobAsync(150));

        var scan = controller.ScanGroupAsync(0);
        Assert.Equal(PanelOutcome.Error("A scan or a pending restore is running"), await controller.SelectJobAsync(3));
        controller.CancelScan();
        await scan;

        _driver.RobotReadySignal.Set(true);
        _driver.WeldingStart = true;
        await Until(() => _driver.ProcessActiveSignal.Value);
        Assert.Equal(PanelOutcome.Error("Arc is on"), await controller.SelectJobAsync(3));

        _welder.Answering = false;
        await Until(() => !_driver.IsOnline);
        Assert.Equal(PanelOutcome.Error("Welder offline"), await controller.SelectJobAsync(3));
        Assert.Null(_catalog.Job(Id, 3).LastProbe);
    }

    [Fact]
    public async Task A_selection_probes_the_job_and_records_it_into_the_catalog()
    {
        using var controller = new JobPanelController(_driver, _catalog);
        await InJobMode();
        Assert.Equal(PanelOutcome.Success, await controller.SelectJobAsync(5));
        Assert.Equal(5, _driver.JobNumberSignal.Value);
        Assert.True(_catalog.Job(Id, 5).LastProbe?.Snapshot.Experimental);
        Assert.Equal(1, _catalog.Groups(Id)[0].StoredJobs);
        Assert.Null(controller.SyncingJob);
    }

    [Fact]
    public async Task Without_a_catalog_a_selection_only_writes_the_job_number()
    {
        using var controller = new JobPanelController(_driver, null);
        await Until(() => _driver.IsOnline && _driver.MaxSelectableJob > 0);
        Assert.Equal(PanelOutcome.Success, await controller.SelectJobAsync(3));
        Assert.False(_driver.IsProbing);
        await Until(() => _welder.Received(T.JobRegister) == 3);
    }

    [Fact]
    public async Task A_scan_ends_with_its_summary_and_records_every_job()
    {
        using var controller = new JobPanelController(_driver, _catalog);
        await InJobMode();
        var result = await controller.ScanGroupAsync(0);
        Assert.Equal(JobProbeStop.Completed, result.StoppedBy);
        Assert.Equal(new JobPanelView(false, 10, 10, null, "Scan complete: 10 jobs probed; job 1 restored", false, null),
            controller.View);
        Assert.Equal(6, _catalog.Groups(Id)[0].StoredJobs);
        controller.ClearBanner();
        Assert.Null(controller.Banner);
    }

    [Fact]
    public async Task A_scan_whose_results_are_not_saved_shows_the_persistence_warning()
    {
        using var controller = new JobPanelController(_driver, new ReadOnlyCatalog(_catalog));
        await InJobMode();
        await controller.ScanGroupAsync(0);
        Assert.Equal("Scan results not saved: catalog is read-only", controller.ScanWarning);
        Assert.False(controller.BannerIsWarning);
    }
}

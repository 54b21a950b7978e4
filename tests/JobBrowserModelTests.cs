/*
 * Tests JobBrowserModel's static paging and tile functions with fixed inputs and no driver or
 * welder.
 */
using EvraNix.WeldingMachine.Fronius.Ui;
using RocketWelder.SDK.Devices.Welding;

namespace EvraNix.WeldingMachine.Fronius.Tests;

public sealed class JobBrowserModelTests
{
    /// <summary>
    /// Builds a catalog entry. When stored is given, the entry carries a probe whose snapshot holds
    /// 230 and 9.5, with stored as its first value. When stored is null, the entry has no probe at
    /// all.
    /// </summary>
    private static WeldingJobEntry Entry(int job, bool? stored = null, bool hidden = false) =>
        new(job, null, hidden, stored is { } s
            ? new WeldingJobProbeRecord(job, DateTimeOffset.UtcNow, new WeldingJobSnapshot(s, 230f, 9.5f, null, false))
            : null);

    [Fact]
    public void Pages_hold_ten_groups_and_end_at_the_group_of_the_highest_job()
    {
        // PageOf(100) is 1 and PageOf(99) is 0, so each page spans a hundred jobs in ten groups of
        // ten.
        Assert.Equal(1, JobBrowserModel.PageOf(100));
        Assert.Equal(0, JobBrowserModel.PageOf(99));
        Assert.Equal(2, JobBrowserModel.PageCount(149));
        Assert.Equal(1, JobBrowserModel.PageCount(99));
        Assert.Equal("10–14", JobBrowserModel.PageLabel(1, 149));
        // On page 1 with highest job 149, only groups 10 to 14 appear, and active job 123 falls in
        // group 12, the only one flagged.
        var lastPage = JobBrowserModel.Groups([new WeldingJobGroup("Frames", 3)], 1, 123, 149);
        Assert.Equal([10, 11, 12, 13, 14], lastPage.Select(g => g.Number));
        Assert.Equal([12], lastPage.Where(g => g.ContainsActive).Select(g => g.Number));
        // Active job -1 lies in no group. Group 1 has no catalog entry, so it has no name and
        // reads 0 jobs.
        var first = JobBrowserModel.Groups([new WeldingJobGroup("Frames", 1)], 0, -1, 149);
        Assert.Equal(("Frames", "1 job"), (first[0].Name, first[0].CountText));
        Assert.Equal((null, "0 jobs"), (first[1].Name, first[1].CountText));
        Assert.DoesNotContain(first, g => g.ContainsActive);
    }

    [Fact]
    public void Job_tiles_show_state_marks_and_hidden_jobs_only_while_managing()
    {
        WeldingJobEntry[] entries = [Entry(140, stored: true), Entry(141, stored: false), Entry(142, hidden: true), Entry(143), Entry(150, stored: true)];
        // Job 142 is hidden, so it is left out while not managing. Job 150 is above the highest
        // job 149, so it shows as not selectable. Job 143 has no probe, so it shows as unknown.
        var tiles = JobBrowserModel.Jobs(entries, 140, 141, 149, manage: false);
        Assert.Equal([140, 141, 143, 150], tiles.Select(t => t.Number));
        Assert.Equal([JobTileState.Populated, JobTileState.Empty, JobTileState.Unknown, JobTileState.NotSelectable],
            tiles.Select(t => t.State));
        Assert.Equal("230 A · 9.5 m/min", tiles[0].Subtitle);
        Assert.Null(tiles[1].Subtitle);
        Assert.Equal([140], tiles.Where(t => t.IsActive).Select(t => t.Number));
        Assert.Equal([141], tiles.Where(t => t.IsSyncing).Select(t => t.Number));
        var managed = JobBrowserModel.Jobs(entries, 140, null, 149, manage: true);
        Assert.True(managed.Single(t => t.Number == 142).Hidden);
    }
}

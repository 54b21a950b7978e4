/*
 * Tests ScanRecorder. Probe records are fed in one at a time with Add, and CompleteAsync then
 * hands them to the save callback in batches. SavedCount counts the records that were saved, and
 * only the first save failure reaches the warning callback.
 */
using EvraNix.WeldingMachine.Fronius.Ui;
using RocketWelder.SDK.Devices.Welding;

namespace EvraNix.WeldingMachine.Fronius.Tests;

public sealed class ScanRecorderTests
{
    /// <summary>
    /// Builds a record that only these tests read the job number of; the time and snapshot are
    /// filled in just to construct it.
    /// </summary>
    private static WeldingJobProbeRecord Record(int job) =>
        new(job, DateTimeOffset.UtcNow, new WeldingJobSnapshot(true, null, null, null, false));

    [Fact]
    public async Task Records_are_saved_in_one_batch_per_group_in_order()
    {
        var batches = new List<int[]>();
        var recorder = new ScanRecorder(batch =>
        {
            // Keeps only the job numbers, so each saved batch can be compared with a plain array.
            batches.Add(batch.Select(r => r.JobNumber).ToArray());
            return Task.CompletedTask;
        });
        foreach (var job in new[] { 3, 4, 12, 19, 25 }) recorder.Add(Record(job));
        await recorder.CompleteAsync();
        // Jobs 3, 4, 12, 19 and 25 split as [3,4], [12,19], [25], which is the same as grouping
        // them by job number divided by ten.
        Assert.Equal([[3, 4], [12, 19], [25]], batches);
        Assert.Equal(5, recorder.SavedCount);
    }

    [Fact]
    public async Task Only_the_first_failed_save_is_reported()
    {
        var warnings = new List<string>();
        var failures = 0;
        // The callback throws on every call, and failures counts the calls. Only the first call's
        // exception carries "disk full".
        var recorder = new ScanRecorder(_ => throw new IOException(++failures == 1 ? "disk full" : "again"), warnings.Add);
        recorder.Add(Record(1));
        recorder.Add(Record(11));
        await recorder.CompleteAsync();
        // Jobs 1 and 11 fall in different groups, so a save is still attempted for the second
        // batch after the first one fails.
        Assert.Equal(2, failures);
        Assert.Equal(["Scan results not saved: disk full"], warnings);
        // Neither batch saved, so no record counts as saved.
        Assert.Equal(0, recorder.SavedCount);
    }
}

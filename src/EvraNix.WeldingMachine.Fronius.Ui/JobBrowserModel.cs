using RocketWelder.SDK.Devices.Welding;

namespace EvraNix.WeldingMachine.Fronius.Ui;

public enum JobTileState { Unknown, Empty, Populated, NotSelectable }

public sealed record GroupTileView(int Number, string? Name, string CountText, bool ContainsActive);

public sealed record JobTileView(int Number, string Title, string? Subtitle, JobTileState State, bool IsActive,
    bool IsSyncing, bool Hidden, bool Experimental);

/// <summary>
/// The job browser's rules: ten jobs a group and ten group tiles a page, up to the group of the welder's
/// highest selectable job; jobs above it cannot be selected; hidden jobs show only while managing.
/// </summary>
public static class JobBrowserModel
{
    public const int JobsPerGroup = 10, GroupsPerPage = 10;

    public static int LastGroup(int maxJob) => maxJob / JobsPerGroup;

    public static int PageOf(int job) => job / (JobsPerGroup * GroupsPerPage);

    public static int PageCount(int maxJob) => LastGroup(maxJob) / GroupsPerPage + 1;

    /// <returns>The page's group numbers, for example "10–14".</returns>
    public static string PageLabel(int page, int maxJob) =>
        $"{page * GroupsPerPage}–{Math.Min(page * GroupsPerPage + GroupsPerPage - 1, LastGroup(maxJob))}";

    /// <param name="groups">The catalog's groups, indexed by number; a group past its end is unknown.</param>
    /// <param name="activeJob">The welder's job; negative when not known.</param>
    public static IReadOnlyList<GroupTileView> Groups(IReadOnlyList<WeldingJobGroup> groups, int page, int activeJob,
        int maxJob)
    {
        var first = page * GroupsPerPage;
        var count = Math.Min(GroupsPerPage, LastGroup(maxJob) - first + 1);
        return Enumerable.Range(first, Math.Max(0, count)).Select(number =>
        {
            var group = number < groups.Count ? groups[number] : null;
            var stored = group?.StoredJobs ?? 0;
            return new GroupTileView(number, group?.Name, stored == 1 ? "1 job" : $"{stored} jobs",
                activeJob >= 0 && activeJob / JobsPerGroup == number);
        }).ToArray();
    }

    public static IReadOnlyList<JobTileView> Jobs(IReadOnlyList<WeldingJobEntry> entries, int activeJob, int? syncingJob,
        int maxJob, bool manage) =>
        entries.Where(e => manage || !e.Hidden).Select(e =>
        {
            var snapshot = e.LastProbe?.Snapshot;
            var state = e.JobNumber > maxJob ? JobTileState.NotSelectable
                : snapshot is null ? JobTileState.Unknown
                : snapshot.HasJob ? JobTileState.Populated
                : JobTileState.Empty;
            var subtitle = state == JobTileState.Populated && snapshot is { CurrentA: { } a, WireFeedMMin: { } w }
                ? $"{a:0} A · {w:0.0} m/min" : null;
            return new JobTileView(e.JobNumber, e.Name ?? "", subtitle, state, e.JobNumber == activeJob,
                e.JobNumber == syncingJob, e.Hidden, snapshot?.Experimental == true);
        }).ToArray();

    public static string StateText(JobTileState state) => state switch
    {
        JobTileState.Empty => "Empty",
        JobTileState.Populated => "Stored",
        JobTileState.NotSelectable => "Not selectable",
        _ => "Not scanned",
    };
}

// Stand-in for the welding-cell host's job catalog (the host's own, served by no registry):
// keeps names, hidden flags and last probes per welder in memory.
using RocketWelder.SDK.Abstractions;

namespace RocketWelder.SDK.Devices.Welding;

public sealed class InMemoryWeldingJobCatalog : IWeldingJobCatalog
{
    private readonly Lock _gate = new();
    private readonly Dictionary<(DeviceId Welder, int Job), WeldingJobEntry> _jobs = new();
    private readonly Dictionary<(DeviceId Welder, int Group), string> _groupNames = new();

    public event Action<DeviceId>? Changed;

    public IReadOnlyList<WeldingJobGroup> Groups(DeviceId welder)
    {
        lock (_gate)
        {
            var count = _jobs.Keys.Where(k => k.Welder == welder).Select(k => k.Job / 10 + 1)
                .Concat(_groupNames.Keys.Where(k => k.Welder == welder).Select(k => k.Group + 1))
                .DefaultIfEmpty(0).Max();
            return Enumerable.Range(0, count).Select(g => new WeldingJobGroup(
                _groupNames.GetValueOrDefault((welder, g)),
                Jobs(welder, g).Count(e => e.LastProbe?.Snapshot.HasJob == true))).ToArray();
        }
    }

    public IReadOnlyList<WeldingJobEntry> Jobs(DeviceId welder, int group) =>
        Enumerable.Range(group * 10, 10).Select(job => Job(welder, job)).ToArray();

    public WeldingJobEntry Job(DeviceId welder, int job)
    {
        lock (_gate) return _jobs.GetValueOrDefault((welder, job)) ?? new WeldingJobEntry(job, null, false, null);
    }

    public Task RecordProbesAsync(DeviceId welder, IReadOnlyList<WeldingJobProbeRecord> records,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        lock (_gate)
        {
            foreach (var record in records)
                _jobs[(welder, record.JobNumber)] = Job(welder, record.JobNumber) with { LastProbe = record };
        }
        return Raise(welder);
    }

    public Task NameGroupAsync(DeviceId welder, int group, string? name)
    {
        lock (_gate)
        {
            if (name is null) _groupNames.Remove((welder, group));
            else _groupNames[(welder, group)] = name;
        }
        return Raise(welder);
    }

    public Task NameJobAsync(DeviceId welder, int job, string? name) =>
        Change(welder, job, e => e with { Name = name });

    public Task HideJobAsync(DeviceId welder, int job, bool hidden) =>
        Change(welder, job, e => e with { Hidden = hidden });

    private Task Change(DeviceId welder, int job, Func<WeldingJobEntry, WeldingJobEntry> change)
    {
        lock (_gate) _jobs[(welder, job)] = change(Job(welder, job));
        return Raise(welder);
    }

    private Task Raise(DeviceId welder)
    {
        Changed?.Invoke(welder);
        return Task.CompletedTask;
    }
}

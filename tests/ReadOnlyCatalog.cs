/*
 * Wraps another job catalog so that group and job lookups, and subscriptions to its Changed event,
 * pass straight through to it, while every method that would save something throws
 * InvalidOperationException.
 */
using RocketWelder.SDK.Abstractions;
using RocketWelder.SDK.Devices.Welding;

namespace EvraNix.WeldingMachine.Fronius.Tests;

/// <summary>A catalog that reads but cannot save.</summary>
sealed class ReadOnlyCatalog(IWeldingJobCatalog inner) : IWeldingJobCatalog
{
    /// <summary>
    /// Handlers are attached to the wrapped catalog itself, so they are raised for any change made
    /// to it, including changes made through other references to it.
    /// </summary>
    public event Action<DeviceId>? Changed { add => inner.Changed += value; remove => inner.Changed -= value; }
    public IReadOnlyList<WeldingJobGroup> Groups(DeviceId welder) => inner.Groups(welder);
    public IReadOnlyList<WeldingJobEntry> Jobs(DeviceId welder, int group) => inner.Jobs(welder, group);
    public WeldingJobEntry Job(DeviceId welder, int job) => inner.Job(welder, job);
    /// <summary>
    /// Each write method calls Fail. The exception is thrown at the call itself, not stored in a
    /// returned Task, so the caller sees it before it can await anything.
    /// </summary>
    public Task RecordProbesAsync(DeviceId welder, IReadOnlyList<WeldingJobProbeRecord> records, CancellationToken ct = default) => Fail();
    public Task NameGroupAsync(DeviceId welder, int group, string? name) => Fail();
    public Task NameJobAsync(DeviceId welder, int job, string? name) => Fail();
    public Task HideJobAsync(DeviceId welder, int job, bool hidden) => Fail();
    /// <summary>
    /// The message text matters: the TPS5000 panel test expects it back in a snackbar as "Not
    /// saved: catalog is read-only".
    /// </summary>
    private static Task Fail() => throw new InvalidOperationException("catalog is read-only");
}

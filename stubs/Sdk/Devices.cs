// Stand-in for the host SDK's RocketWelder.SDK.Abstractions and RocketWelder.SDK.Devices.Welding contracts
// (the maker's, served by no registry): the members this product calls.
using EvraNix.Drawing;
using EvraNix.Signals;
using RocketWelder.SDK.Abstractions;

namespace RocketWelder.SDK.Abstractions
{
    public readonly record struct DeviceId(string Value)
    {
        public override string ToString() => Value;
    }

    public interface IDevice
    {
        DeviceId Id { get; }
    }
}

namespace RocketWelder.SDK.Devices.Welding
{
    /// <summary>What the host's welder components read and write.</summary>
    public interface IWeldingMachine : IDevice
    {
        ISignal<Amps<float>> CurrentSignal { get; }
        ISignal<Volts<float>> WeldingVoltageSignal { get; }
        ISignal<Speed<float>> WireFeedSpeedSignal { get; }
        ISignal<bool>? ProcessActiveSignal { get; }
        ISignal<bool> WeldingStartSignal { get; }
        ISignal<bool>? GasSignal { get; }
    }

    public enum WeldingMode { None, Standard, Synergic, Job }

    public enum WireJogDirection { Stopped, Forward, Backward }

    /// <summary>The host's per-welder job names, hidden flags and last probes.</summary>
    public interface IWeldingJobCatalog
    {
        event Action<DeviceId>? Changed;

        /// <summary>Indexed by group number (ten jobs a group); groups past the end are unknown.</summary>
        IReadOnlyList<WeldingJobGroup> Groups(DeviceId welder);

        /// <summary>The group's ten jobs.</summary>
        IReadOnlyList<WeldingJobEntry> Jobs(DeviceId welder, int group);

        WeldingJobEntry Job(DeviceId welder, int job);
        Task RecordProbesAsync(DeviceId welder, IReadOnlyList<WeldingJobProbeRecord> records, CancellationToken ct = default);
        Task NameGroupAsync(DeviceId welder, int group, string? name);
        Task NameJobAsync(DeviceId welder, int job, string? name);
        Task HideJobAsync(DeviceId welder, int job, bool hidden);
    }

    /// <param name="StoredJobs">Jobs of the group that a probe found stored.</param>
    public sealed record WeldingJobGroup(string? Name, int StoredJobs);

    public sealed record WeldingJobEntry(int JobNumber, string? Name, bool Hidden, WeldingJobProbeRecord? LastProbe);

    public sealed record WeldingJobProbeRecord(int JobNumber, DateTimeOffset ProbedAt, WeldingJobSnapshot Snapshot);

    /// <summary>What a probe read of one job slot; null where the welder did not report it.</summary>
    public sealed record WeldingJobSnapshot(bool HasJob, float? CurrentA, float? WireFeedMMin,
        float? SheetThicknessMm, bool Experimental);

    public enum JobProbeStop
    {
        None, Completed, ProcessActive, WeldingStart, NotInJobMode, WelderOffline, ScanRunning, Busy,
        JobOutOfRange, Cancelled, Silent, SelectedJobChanged, JobChanged, ReadFailed, Disposed,
    }

    public sealed record JobScanResult(IReadOnlyList<WeldingJobProbeRecord> Results, JobProbeStop StoppedBy,
        int OriginalJob, bool Restored, int? JobAtEnd);

    public sealed class JobProbeRefusedException(JobProbeStop reason) : Exception($"Job probe refused: {reason}")
    {
        public JobProbeStop Reason { get; } = reason;
    }
}

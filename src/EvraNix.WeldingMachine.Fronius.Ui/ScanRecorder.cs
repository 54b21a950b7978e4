using RocketWelder.SDK.Devices.Welding;

namespace EvraNix.WeldingMachine.Fronius.Ui;

/// <summary>
/// Lazy, batched persistence behind the scan progress reporter: one ordering chain
/// in record order, with the writes off the reporter's thread, and only the first
/// save failure reported.
/// </summary>
/// <remarks>
/// Records accumulate per group of ten jobs. A batch is flushed when a record of
/// another group arrives, when the group's last job (x9) is added, and on
/// <see cref="CompleteAsync"/>.
/// </remarks>
public sealed class ScanRecorder(
    Func<IReadOnlyList<WeldingJobProbeRecord>, Task> sink,
    Action<string>? onWarning = null)
{
    private readonly Func<IReadOnlyList<WeldingJobProbeRecord>, Task> _sink =
        sink ?? throw new ArgumentNullException(nameof(sink));
    private readonly Action<string>? _onWarning = onWarning;
    private readonly Lock _gate = new();
    private readonly List<WeldingJobProbeRecord> _buffer = new();
    private Task _chain = Task.CompletedTask;   // serializes persistence in progress order
    private int _warned;                        // max one save error reaches the screen
    public string? Warning { get; private set; }
    /// <summary>
    /// Records that were saved successfully; a failed save does not count.
    /// </summary>
    public int SavedCount { get; private set; }

    public void Add(WeldingJobProbeRecord record)
    {
        ArgumentNullException.ThrowIfNull(record);
        lock (_gate)
        {
            // A record from another group flushes the buffered one first; the
            // group's last job flushes right away.
            if (_buffer.Count > 0 && _buffer[^1].JobNumber / 10 != record.JobNumber / 10)
            {
                // Integer division picks the group: 17 then 20 gives 1 and 2, so the batch holding
                // 17 is written first.
                FlushLocked();
            }
            _buffer.Add(record);
            // Job 19 flushes 10..19 at once. A range ending mid-group, such as at 35, waits for
            // CompleteAsync.
            if (record.JobNumber % 10 == 9)
            {
                FlushLocked();
            }
        }
    }

    /// <summary>Flushes what is left and returns the persistence chain. Await before
    /// treating the scan as done.</summary>
    public Task CompleteAsync()
    {
        lock (_gate)
        {
            FlushLocked();
            return _chain;
        }
    }

    // lock held
    private void FlushLocked()
    {
        if (_buffer.Count == 0) return;    // nothing to flush
        // Copied before Clear, because the sink reads the batch later, off the lock.
        var batch = _buffer.ToArray();
        _buffer.Clear();
        // Each batch waits for the previous one, so writes run one at a time in flush order.
        _chain = RunAfter(_chain, batch);
    }

    private async Task RunAfter(Task previous, IReadOnlyList<WeldingJobProbeRecord> batch)
    {
        // RunAfter catches sink exceptions, so `previous` never faults and one failed batch does
        // not stop the later ones.
        await previous.ConfigureAwait(false);
        // Leave the reporter's thread before writing, so the save never runs
        // synchronously inside the progress callback.
        await Task.Yield();
        try
        {
            await _sink(batch).ConfigureAwait(false);
            lock (_gate) SavedCount += batch.Count;
        }
        catch (Exception ex)
        {
            // First failure wins: later ones add nothing.
            if (Interlocked.Exchange(ref _warned, 1) == 0)
            {
                // Set once, and raised on the chain's thread rather than the reporter's.
                Warning = JobProbeTexts.ScanNotSaved(ex.Message);
                _onWarning?.Invoke(Warning);
            }
        }
    }

}

using EvraNix.WeldingMachine.Fronius.StandIns;
using RocketWelder.SDK.Abstractions;
using RocketWelder.SDK.Devices.Welding;

namespace EvraNix.WeldingMachine.Fronius.Tests;

static class Wait
{
    /// <summary>Polls until <paramref name="condition"/> holds; fails after five seconds.</summary>
    public static async Task Until(Func<bool> condition)
    {
        // The same five seconds as PanelContext.Timeout, but awaited rather than spun, for the
        // tests that run no renderer.
        var deadline = DateTime.UtcNow.AddSeconds(5);
        while (!condition())
        {
            // The condition is checked before the deadline, so a condition that holds at the last
            // poll still passes.
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            await Task.Delay(10);
        }
    }
}

/// <summary>A TPS5000 driver on its stand-in welder, both stopped after the test.</summary>
public abstract class Tps5000Rig : IDisposable
{
    protected static readonly DeviceId Id = new("tps5000");

    /// <summary>
    /// The welder property initializer runs before this body, so the driver gets a constructed
    /// welder.
    /// </summary>
    protected Tps5000Rig() => Driver = new FroniusWeldingMachine_TPS5000(Id, Welder);

    protected Tps5000Welder Welder { get; } = new();
    protected FroniusWeldingMachine_TPS5000 Driver { get; }

    /// <summary>Switches the welder to Job mode, on the job it powers up with.</summary>
    protected async Task InJobModeOnJob1()
    {
        Driver.ModeSignal.Set(WeldingMode.Job);
        await Wait.Until(() => Driver.ProbeBlocker == JobProbeStop.None && Driver.JobNumberSignal.Value == 1);
    }

    public void Dispose()
    {
        // The driver is stopped before its welder so it does not poll a disposed welder.
        Driver.Dispose();
        Welder.Dispose();
    }
}

using EvraNix.WeldingMachine.Fronius.CanOpen;
using EvraNix.WeldingMachine.Fronius.StandIns;
using RocketWelder.SDK.Abstractions;
using RocketWelder.SDK.Devices.Welding;
using static EvraNix.WeldingMachine.Fronius.Tests.Wait;
using R = EvraNix.WeldingMachine.Fronius.FroniusIWaveRegisterMap;
using T = EvraNix.WeldingMachine.Fronius.FroniusWeldingMachine_TPS5000;

namespace EvraNix.WeldingMachine.Fronius.Tests;

public sealed class DriverTests : Tps5000Rig
{
    [Fact]
    public async Task A_setpoint_write_is_syncing_until_the_welder_confirms_it()
    {
        await Until(() => Driver.PowerCorrection.HasValue);
        Driver.PowerCorrection.Set(62f);
        Assert.True(Driver.IsSyncing(FroniusSetpointId.PowerCorrection));
        await Until(() =>
        {
            Assert.Equal(62f, Driver.PowerCorrection.Value);   // no read-back overwrites it meanwhile
            return !Driver.IsSyncing(FroniusSetpointId.PowerCorrection);
        });
        // The welder received 620 for a setpoint of 62, so the driver writes this value scaled by
        // ten.
        Assert.Equal(620, Welder.Received(T.PowerOrWireFeed));
    }

    [Fact]
    public async Task A_mode_command_is_confirmed_by_the_welder()
    {
        await Until(() => Driver.ConfirmedMode == WeldingMode.Synergic);
        Driver.ModeSignal.Set(WeldingMode.Job);
        Assert.True(Driver.IsSyncing(FroniusSetpointId.Mode));
        await Until(() => Driver.ConfirmedMode == WeldingMode.Job && !Driver.IsSyncing(FroniusSetpointId.Mode));
    }

    [Fact]
    public async Task The_refused_E_range_read_leaves_no_limits()
    {
        await Until(() => Driver.ERangeRefused);
        Assert.True(Driver.IsOnline);
        Assert.Null(Driver.Limits);
    }

    [Fact]
    public async Task TheDriver_is_offline_while_its_welder_does_not_answer()
    {
        await Until(() => Driver.IsOnline);
        Welder.Answering = false;
        await Until(() => !Driver.IsOnline);
        Welder.Answering = true;
        await Until(() => Driver.IsOnline);
    }

    [Fact]
    public async Task The_TPS_4000_refuses_an_operating_mode_change_while_welding()
    {
        using var welder = new Tps4000Welder();
        using var driver = new FroniusWeldingMachine_TPS4000(new DeviceId("tps4000"), welder);
        driver.SetBetriebsart(FroniusBetriebsart.Job);
        driver.WeldingStart = true;
        await Until(() => driver.ProcessActiveSignal.Value);
        Assert.Throws<InvalidOperationException>(() => driver.SetBetriebsart(FroniusBetriebsart.Manual));
        // The refused change must leave the commanded mode at Job.
        Assert.Equal(FroniusBetriebsart.Job, driver.Betriebsart.Value);
    }

    [Fact]
    public async Task An_iWave_pulse_reaches_the_welder_and_goes_back_to_off()
    {
        using var welder = new IWaveWelder();
        using var driver = new FroniusIWaveWeldingMachine(new DeviceId("iwave"), welder);
        await Until(() => driver.ErrorNumberSignal.Value == IWaveWelder.PowerUpError);
        driver.PulseErrorQuit();
        await Until(() => driver.ErrorNumberSignal.Value == 0);
        // The pulse must also end: the last control word the welder received has the error-quit
        // bit clear again.
        await Until(() => (welder.Received(R.ControlWord) >> R.ErrorQuitBit & 1) == 0);
    }
}

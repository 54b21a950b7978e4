/*
 * Renders FroniusTps4000View bound to a TPS4000 driver that is built on a Tps4000Welder. The view
 * is then operated through its markup, and the tests check the values the welder received for the
 * driver's object constants. Until is given conditions on the welder side and Eventually is given
 * assertions on the rendered markup.
 */
using Bunit;
using EvraNix.WeldingMachine.Fronius.CanOpen;
using EvraNix.WeldingMachine.Fronius.StandIns;
using EvraNix.WeldingMachine.Fronius.Ui.Components;
using RocketWelder.SDK.Abstractions;
using T = EvraNix.WeldingMachine.Fronius.CanOpen.FroniusWeldingMachine_TPS4000;

namespace EvraNix.WeldingMachine.Fronius.Tests;

/// <summary>The TPS 4000 panel (jobs 15–16) on the driver and its stand-in welder, as the example host renders it.</summary>
public sealed class Tps4000PanelTests : PanelContext
{
    private readonly Tps4000Welder _welder;
    private readonly IRenderedComponent<FroniusTps4000View> _cut;

    public Tps4000PanelTests()
    {
        _welder = Own(new Tps4000Welder());
        // The driver talks to _welder, so Received on _welder shows what the panel commanded.
        var driver = Own(new T(new DeviceId("tps4000"), _welder));
        _cut = Render<FroniusTps4000View>(p => p.Add(v => v.Device, driver));
    }

    private void Eventually(Action assertion) => Eventually(_cut, assertion);
    /// <summary>
    /// The operating-mode picker is the first MudBlazor select in the markup. It is looked up again
    /// on every pick.
    /// </summary>
    private void OperatingMode(string label) => Pick(() => _cut.Find("div.mud-select"), label);

    [Fact]
    public void An_operating_mode_is_commanded_with_its_help_and_locked_while_welding()
    {
        OperatingMode("Manual");
        // The mode arrives at the welder as the enum's integer value.
        Until(() => _welder.Received(T.BetriebsartObject) == (int)FroniusBetriebsart.Manual);
        Eventually(() => Assert.Contains("Manual — operator-set parameters; corrections still apply.", _cut.Markup));
        Assert.Contains("Commanded-only — no readback to confirm the welder accepted this mode.", _cut.Markup);
        // Checking the welding-start box sets the control object to 1. After that the mode
        // select's input is rendered disabled.
        Change(() => _cut.Find("input[data-testid=welding-start]"), true);
        Until(() => _welder.Received(T.ControlObject) == 1);
        Eventually(() => Assert.Contains("Mode is locked while welding", _cut.Markup));
        Assert.True(_cut.Find("div.mud-select input").HasAttribute("disabled"));
    }

    [Fact]
    public void Setpoints_show_in_the_modes_that_take_them_and_are_written_to_the_welder()
    {
        Assert.Contains("Select an operating mode…", _cut.Markup);
        OperatingMode("CC / CV");
        // CC / CV has no setpoint controls, while Job mode shows a welding-power slider.
        Eventually(() => Assert.Contains("No tunable setpoints in this mode.", _cut.Markup));
        OperatingMode("Job");
        Eventually(() => Assert.Contains("Welding power", _cut.Markup));
        Input(() => _cut.FindAll("input[type=range]").First(), "70");
        // The slider's 70 % reaches the welder as 700, i.e. ten units per percent.
        Until(() => _welder.Received(T.PowerObject) == 700);
        Eventually(() => Assert.Contains("70 %", _cut.Markup));
    }
}

using AngleSharp.Dom;
using Bunit;
using EvraNix.WeldingMachine.Fronius.StandIns;
using EvraNix.WeldingMachine.Fronius.Ui.Components;
using RocketWelder.SDK.Abstractions;
using R = EvraNix.WeldingMachine.Fronius.FroniusIWaveRegisterMap;

namespace EvraNix.WeldingMachine.Fronius.Tests;

/// <summary>The iWave panel (jobs 12–14) on the driver and its stand-in welder, as the example host renders it.</summary>
public sealed class IWavePanelTests : PanelContext
{
    private readonly IWaveWelder _welder;
    private FroniusIWaveWeldingMachine? _driver;
    private IRenderedComponent<FroniusIWaveView> _cut = null!;

    public IWavePanelTests() => _welder = Own(new IWaveWelder());

    private void Panel()
    {
        // The driver is built on the first call only, so a second render reuses it.
        _driver ??= Own(new FroniusIWaveWeldingMachine(new DeviceId("iwave"), _welder));
        _cut = Render<FroniusIWaveView>(p => p.Add(v => v.Device, _driver));
    }

    private void Eventually(Action assertion) => Eventually(_cut, assertion);
    /// <summary>
    /// Reads one bit of the last control word the welder received. With no write yet, Received is
    /// null, the comparison with 1 fails, and the bit counts as off.
    /// </summary>
    private bool Bit(int bit) => (_welder.Received(R.ControlWord) >> bit & 1) == 1;
    /// <summary>
    /// The first MudSelect on the panel is taken to be the working-mode picker.
    /// </summary>
    private void WorkingMode(string label) => Pick(() => _cut.FindAll("div.mud-select").First(), label);
    private Func<IElement> Switch(string label) =>
        () => _cut.FindAll(".mud-switch").First(s => s.TextContent.Contains(label)).QuerySelector("input")!;

    /// <summary>
    /// Collects the labels of the rows that hold a slider, in markup order, because the tests
    /// compare them as an ordered list.
    /// </summary>
    private IEnumerable<string> Setpoints() =>
        _cut.FindAll("div.mb-3").Where(d => d.QuerySelector(".mud-slider") is not null)
            .Select(d => d.QuerySelector(".mud-typography-body2")!.TextContent);

    [Fact]
    public void A_working_mode_is_commanded_with_its_help_and_the_switches_reach_the_welder()
    {
        Panel();
        Eventually(() => Assert.Contains("No mode commanded yet — 2-step characteristics is in effect by default.", _cut.Markup));
        WorkingMode("Job");
        // Until is used here, not Eventually, because the write shows only in the welder's
        // Received values and not in the markup.
        Until(() => _welder.Received(R.WorkingModeRegister) == (int)FroniusIWaveWorkingMode.Job);
        Eventually(() => Assert.Contains("Runs a stored job. Select it with the Job number field.", _cut.Markup));
        Assert.Contains("Commanded-only — the Standard Image has no Working-mode read-back to confirm it.", _cut.Markup);
        Change(Switch("Gas"), true);
        Until(() => Bit(R.GasBit));
        Change(Switch("Wire forward"), true);
        Eventually(() => Assert.Contains("Wire is feeding — switch off to stop.", _cut.Markup));
        Until(() => Bit(R.WireForwardBit));
    }

    [Fact]
    public void The_setpoints_follow_the_working_mode_and_are_written_to_the_welder()
    {
        Panel();
        Eventually(() => Assert.Equal(["Wire feed speed", "Arc length correction", "Pulse/dynamic correction", "Welding speed"], Setpoints()));
        WorkingMode("MIG/MAG Standard-Manual");
        Eventually(() => Assert.Equal(["Welding voltage", "Dynamic", "Welding speed"], Setpoints()));
        // The slider is set to 25.5 and the welder receives 255, so the voltage is written in
        // tenths.
        Input(() => _cut.FindAll("div.mb-3").First(d => d.TextContent.Contains("Welding voltage")).QuerySelector("input[type=range]")!, "25.5");
        Until(() => _welder.Received(R.VoltageSetpoint) == 255);
        WorkingMode("Idle");
        Eventually(() => Assert.Equal(["Welding speed"], Setpoints()));
        Assert.Contains("No tunable command values in this working mode.", _cut.Markup);
    }

    [Fact]
    public void The_diagnostics_show_faults_first_decode_the_status_and_clear_with_error_quit()
    {
        // The welder is silenced before Panel, so the driver's first reads get NoAnswer and the
        // panel opens with no actual values.
        _welder.Answering = false;
        Panel();
        Click(() => _cut.Find(".mud-expand-panel-header"));
        Eventually(() => Assert.Contains("No actual values reported.", _cut.Markup));
        _welder.Answering = true;
        Eventually(() => Assert.Equal(["1 fault", "System not ready"], _cut.FindAll(".mud-chip").Take(2).Select(c => c.TextContent.Trim())));
        Eventually(() => Assert.Contains("MIG/MAG standard synergic", _cut.Markup));
        Eventually(() => Assert.Contains($"{IWaveWelder.PowerUpError}", _cut.FindAll("tr").First(r => r.TextContent.Contains("Error number")).TextContent));
        Click(() => _cut.FindAll("button").First(b => b.TextContent.Contains("Error quit")));
        Eventually(() => Assert.Equal("Ready", _cut.FindAll(".mud-chip").First().TextContent.Trim()));
        Assert.DoesNotContain("No actual values reported.", _cut.Markup);
    }
}

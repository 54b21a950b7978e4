/*
 * Renders FroniusWelderView bound to a TPS5000 driver that runs on a Tps5000Welder, then operates
 * the panel through its data-testid markup and checks both the markup and the values the welder
 * received. Panel renders the view, waits until the mode buttons are enabled, and switches to the
 * requested mode; every test except the offline one starts there. Elements are looked up through
 * lambdas such as At, so each action finds the element again after a re-render. Until is given
 * welder or catalog conditions, Eventually assertions on the markup.
 */
using AngleSharp.Dom;
using Bunit;
using EvraNix.WeldingMachine.Fronius.StandIns;
using EvraNix.WeldingMachine.Fronius.Ui;
using EvraNix.WeldingMachine.Fronius.Ui.Components;
using MudBlazor;
using RocketWelder.SDK.Abstractions;
using RocketWelder.SDK.Devices.Welding;
using T = EvraNix.WeldingMachine.Fronius.FroniusWeldingMachine_TPS5000;

namespace EvraNix.WeldingMachine.Fronius.Tests;

/// <summary>The TPS5000 panel (jobs 1–11) on the driver and its stand-in welder, as the example host renders it.</summary>
public sealed class Tps5000PanelTests : PanelContext
{
    /// <summary>
    /// The same id is used for the driver and for catalog lookups such as Catalog.Job(Id, 5).
    /// </summary>
    private static readonly DeviceId Id = new("tps5000");
    private readonly Tps5000Welder _welder;
    private T? _driver;
    private IRenderedComponent<FroniusWelderView> _cut = null!;

    public Tps5000PanelTests() => _welder = Own(new Tps5000Welder());

    /// <summary>
    /// The driver is built only on first use. That lets a test set up the welder (Answering =
    /// false) or PanelCatalog before the driver exists.
    /// </summary>
    private T Driver => _driver ??= Own(new T(Id, _welder));
    /// <summary>
    /// Reads 0 while the welder has received no control word. The expected bits come from the
    /// service test: robot ready is 0b10, FWD adds 0b10000, BACK adds 0b100000, OPEN adds 0b100,
    /// and welding start adds 0b1.
    /// </summary>
    private int Control => _welder.Received(T.ControlWord) ?? 0;

    /// <summary>
    /// Synergic needs no click, because the panel shows Synergic as soon as the welder answers.
    /// </summary>
    private void Panel(WeldingMode mode = WeldingMode.Synergic)
    {
        _cut = Render<FroniusWelderView>(p => p.Add(v => v.Device, Driver));
        // The mode buttons stay disabled while the welder is offline, so clicking before this wait
        // could hit a disabled button.
        Eventually(() => Assert.False(_cut.Find($"[data-testid=mode-button-{mode}]").HasAttribute("disabled")));
        if (mode != WeldingMode.Synergic) Click(At($"[data-testid=mode-button-{mode}]"));
        Eventually(() => Assert.Equal($"{mode}", _cut.Find("[data-testid=mode-body]").GetAttribute("data-mode")));
    }

    /// <summary>The element matching <paramref name="selector"/> (and holding <paramref name="text"/>), found when acted on.</summary>
    private Func<IElement> At(string selector, string text = "") => () => _cut.FindAll(selector).First(e => e.TextContent.Contains(text));
    private string Text(string selector) => _cut.Find(selector).TextContent.Trim();
    private void Eventually(Action assertion) => Eventually(_cut, assertion);
    private void WeldingStart() => Change(At("input[data-testid=welding-start]"), true);

    [Fact]
    public void The_panel_waits_for_the_welder_then_shows_the_licence_hint()
    {
        // This is set before Driver is first read, so the driver starts against a welder that does
        // not answer.
        _welder.Answering = false;
        _cut = Render<FroniusWelderView>(p => p.Add(v => v.Device, Driver));
        Eventually(() => Assert.Equal("Waiting for welder connection…", Text("[data-testid=mode-body]")));
        Assert.Equal("Welder offline", Text("[data-testid=mode-lock-caption]"));
        Assert.Empty(_cut.FindAll("[data-testid=licence-hint]"));
        _welder.Answering = true;
        Eventually(() => Assert.Equal("Synergic", _cut.Find("[data-testid=mode-body]").GetAttribute("data-mode")));
        Eventually(() => Assert.Equal(FroniusWelderViewModel.LicenceHintText, Text("[data-testid=licence-hint]")));
        Assert.Contains("Wire feed", Text("[data-testid=live-cluster]"));
    }

    [Fact]
    public void A_mode_button_commands_the_mode_and_lights_on_confirmation_and_the_bar_locks_while_the_arc_is_on()
    {
        Panel();
        Assert.Equal("true", _cut.Find("[data-testid=mode-button-Synergic]").GetAttribute("data-lit"));
        Click(At("[data-testid=mode-button-Job]"));
        Eventually(() => Assert.Equal("true", _cut.Find("[data-testid=mode-button-Job]").GetAttribute("data-lit")));
        // Job is written to the mode register as its integer value, and the button lights only
        // after that is confirmed.
        Assert.Equal((int)WeldingMode.Job, _welder.Received(T.ModeRegister));
        // Robot ready is set first; without it, welding start does not strike the arc (compare the
        // job test).
        Driver.RobotReadySignal.Set(true);
        WeldingStart();
        Eventually(() => Assert.Equal("Mode is locked while the arc is on", Text("[data-testid=mode-lock-caption]")));
        Assert.True(_cut.Find("[data-testid=mode-button-Standard]").HasAttribute("disabled"));
    }

    [Fact]
    public void A_job_selected_by_number_is_probed_and_recorded_and_a_refusal_shows_as_a_snackbar()
    {
        Panel(WeldingMode.Job);
        Change(At("[data-testid=job-entry] input"), "5");
        Click(At("[data-testid=job-select]"));
        // Waits until the catalog holds a probe of job 5 whose snapshot reports that the job
        // exists.
        Until(() => Catalog.Job(Id, 5).LastProbe?.Snapshot.HasJob == true);
        Eventually(() => Assert.Equal("5", Text("[data-testid=active-job-number]")));
        Eventually(() => Assert.Contains("185", Text("[data-testid=active-job-card]")));   // the job's target current
        WeldingStart();   // without robot ready: welding start, no arc
        // With welding start set, the driver reports WeldingStart as the reason probing is
        // blocked.
        Until(() => Driver.ProbeBlocker == JobProbeStop.WeldingStart);
        Change(At("[data-testid=job-entry] input"), "7");
        Click(At("[data-testid=job-select]"));
        Until(() => Snackbars.Contains("Welding start is set"));
        // The refused selection of job 7 leaves job 5 active, and the refusal only shows as a
        // snackbar.
        Assert.Equal(5, Driver.JobNumberSignal.Value);
        Eventually(() => Assert.True(_cut.Find("[data-testid=scan-group]").HasAttribute("disabled")));
        Change(At("input[data-testid=welding-start]"), false);
        Eventually(() => Assert.Empty(_cut.FindAll("[data-testid=probe-blocker]")));
        // Clearing welding start removes the blocker, and the scan button is enabled again.
        Assert.False(_cut.Find("[data-testid=scan-group]").HasAttribute("disabled"));
    }

    [Fact]
    public void The_job_browser_pages_groups_and_a_tapped_job_tile_selects_the_job()
    {
        // Group 0 is named before the panel renders, so its first tile already shows the name.
        Catalog.NameGroupAsync(Id, 0, "Frames");
        Panel(WeldingMode.Job);
        Eventually(() => Assert.Contains("Frames", Text("[data-testid=group-tile][data-group='0']")));
        Assert.Equal("true", _cut.Find("[data-testid=group-tile][data-group='0']").GetAttribute("data-active"));
        Click(At("button[aria-label='Next groups']"));
        // After paging forward, the tiles show groups 10 to 14.
        Eventually(() => Assert.Equal(["10", "11", "12", "13", "14"], _cut.FindAll("[data-testid=group-tile]").Select(t => t.GetAttribute("data-group"))));
        Click(At("[data-testid=group-tile][data-group='14']"));
        Eventually(() => Assert.Contains("Group 14", _cut.FindAll("[data-testid=job-browser] strong").Select(e => e.TextContent)));
        Click(At("button[aria-label='Previous groups']"));
        Click(At("[data-testid=group-tile][data-group='0']"));
        Click(At("[data-testid=job-tile][data-job='7']"));
        Eventually(() =>
        {
            var tile = _cut.Find("[data-testid=job-tile][data-job='7']");
            Assert.Equal(("true", "Populated"), (tile.GetAttribute("data-active"), tile.GetAttribute("data-state")));
        });
        // Once job 7 has been selected, group 0's tile counts one job.
        Eventually(() => Assert.Contains("1 job", Text("[data-testid=group-tile][data-group='0']")));
    }

    [Fact]
    public void Manage_mode_renames_and_hides_jobs_and_renames_groups_in_the_catalog()
    {
        // Dialogs render in the MudDialogProvider, not in _cut, so sheet and dialog elements are
        // looked up on dialogs.
        var dialogs = Render<MudDialogProvider>();
        Panel(WeldingMode.Job);
        void Choose(string action) => Click(() => dialogs.FindAll("[data-testid=manage-sheet] button").First(b => b.TextContent.Contains(action)));
        void Name(string name)
        {
            Input(() => dialogs.Find(".mud-dialog input"), name);
            Click(() => dialogs.FindAll(".mud-dialog button").First(b => b.TextContent.Contains("Save")));
        }

        // In manage mode, tapping a job or group tile opens the manage sheet instead of selecting
        // the job.
        Click(At("[data-testid=manage]"));
        Click(At("[data-testid=job-tile][data-job='3']"));
        Choose("Rename");
        Name("Bracket left");
        Until(() => Catalog.Job(Id, 3).Name == "Bracket left");
        Eventually(() => Assert.Contains("Bracket left", Text("[data-testid=job-tile][data-job='3']")));
        Click(At("[data-testid=job-tile][data-job='3']"));
        Choose("Hide");
        Until(() => Catalog.Job(Id, 3).Hidden);
        Click(At("[data-testid=group-tile][data-group='0']"));
        Choose("Rename");
        Name("Frames");
        // The list pattern checks only that the first group is now named Frames.
        Until(() => Catalog.Groups(Id) is [{ Name: "Frames" }, ..]);
        // Leaving manage mode shows the job tiles without hidden job 3.
        Click(At("[data-testid=manage]"));
        Eventually(() => Assert.DoesNotContain("3", _cut.FindAll("[data-testid=job-tile]").Select(t => t.GetAttribute("data-job"))));
    }

    [Fact]
    public void A_name_the_catalog_does_not_save_shows_not_saved()
    {
        // Set before Panel, so the panel saves through a catalog whose writes throw. The exception
        // message then appears after "Not saved:".
        PanelCatalog = new ReadOnlyCatalog(Catalog);
        var dialogs = Render<MudDialogProvider>();
        Panel(WeldingMode.Job);
        Click(At("[data-testid=manage]"));
        Click(At("[data-testid=job-tile][data-job='3']"));
        Click(() => dialogs.FindAll("[data-testid=manage-sheet] button").First(b => b.TextContent.Contains("Hide")));
        Until(() => Snackbars.Contains("Not saved: catalog is read-only"));
    }

    [Fact]
    public void A_scan_shows_its_progress_can_be_cancelled_and_its_summary_dismissed()
    {
        Panel(WeldingMode.Job);
        Click(At("[data-testid=scan-group]"));
        // The progress reads " / 10", one group's ten jobs.
        Eventually(() => Assert.Contains(" / 10", Text("[data-testid=scan-progress]")));
        Click(At("[data-testid=scan-cancel]"));
        // The count may be one job or several, and the job active before the scan, job 1, is
        // restored.
        Eventually(() => Assert.Matches(@"^Scan cancelled: \d+ jobs? probed; job 1 restored$", Text("[data-testid=scan-banner]")));
        Assert.Empty(_cut.FindAll("[data-testid=scan-progress]"));
        Click(At("[data-testid=scan-banner] button"));
        Eventually(() => Assert.Empty(_cut.FindAll("[data-testid=scan-banner]")));
    }

    [Fact]
    public void A_correction_steps_and_types_and_while_the_arc_is_on_its_slider_needs_a_hold_and_is_clamped_per_gesture()
    {
        Panel(WeldingMode.Job);
        IElement Power() => _cut.FindAll(".touch-setpoint").First();
        // One step up reaches the welder as 410. Typing 55 then sends 550, ten welder units per
        // displayed unit, so 410 is 41.
        Click(() => Power().QuerySelectorAll("button")[1]);   // +
        Until(() => _welder.Received(T.PowerOrWireFeed) == 410);
        Change(() => Power().QuerySelector(".touch-setpoint__num input")!, "55");
        Until(() => _welder.Received(T.PowerOrWireFeed) == 550);
        Assert.Equal(JobPanel.BoundaryHint, Text("[data-testid=boundary-hint]"));

        Driver.RobotReadySignal.Set(true);
        WeldingStart();
        Eventually(() => Assert.Contains("Hold to adjust (arc live)", Power().TextContent));
        // While the arc is on, the slider stays disabled until the absolutely positioned overlay
        // receives a pointer-down.
        Assert.True(Power().QuerySelector("input[type=range]")!.HasAttribute("disabled"));
        PointerDown(() => Power().QuerySelectorAll("div").Last(d => d.GetAttribute("style")?.Contains("position:absolute") == true));
        Eventually(() => Assert.DoesNotContain("Hold to adjust", Power().TextContent));
        Input(() => Power().QuerySelector("input[type=range]")!, "100");
        PointerUp(() => Power().QuerySelectorAll("div").First(d => d.GetAttribute("style")?.StartsWith("flex:1 1 0") == true));
        // The drag asks for 100, but one gesture moves at most 20 from 55, so the welder gets 75,
        // which is 750.
        Until(() => _welder.Received(T.PowerOrWireFeed) == 750);   // 55 + 20 at most
    }

    [Fact]
    public void The_synergic_panel_writes_the_program_corrections_dynamics_and_gun_mode()
    {
        Panel();
        Pick(() => _cut.FindAll("div.mud-select").First(), "07 — CrNi");
        // The program entry "07 — CrNi" is written to the program register as 7.
        Until(() => _welder.Received(T.ProgramRegister) == 7);
        Click(() => _cut.FindAll(".touch-setpoint").ElementAt(1).QuerySelectorAll("button")[0]);   // arc length −
        // One arc-length step down writes −10, and one dynamics step up writes 10.
        Until(() => _welder.Received(T.ArcLengthOrVoltage) == -10);
        Click(() => _cut.FindAll(".touch-setpoint").ElementAt(2).QuerySelectorAll("button")[1]);   // dynamics +
        Until(() => _welder.Received(T.DynamicsRegister) == 10);
        // The gun-mode picker is the last select that has an input control, and 4-Takt writes 1.
        Pick(() => _cut.FindAll("div.mud-select").Last(e => e.QuerySelector(".mud-input-control") is not null), "4-Takt");
        Until(() => _welder.Received(T.GunModeRegister) == 1);
        Assert.Contains("Wire feed speed:", Text("[data-testid=mode-body]"));
    }

    [Fact]
    public void The_standard_panel_keeps_setpoints_within_the_estimated_bounds_it_names()
    {
        Panel(WeldingMode.Standard);
        Assert.Contains("Using estimated bounds", Text("[data-testid=mode-body]"));
        Change(() => _cut.FindAll(".touch-setpoint__num input").First(), "30");
        // Typing 30 is held to the estimated upper bound of 22.00, which the welder receives as
        // 22000. The voltage 25.5 is sent as 255.
        Until(() => _welder.Received(T.PowerOrWireFeed) == 22000);
        Change(() => _cut.FindAll(".touch-setpoint__num input").ElementAt(1), "25.5");
        Until(() => _welder.Received(T.ArcLengthOrVoltage) == 255);
        Eventually(() => Assert.Equal("22.00", _cut.FindAll(".touch-setpoint__num input").First().GetAttribute("value")));
    }

    [Fact]
    public void The_service_section_sets_robot_ready_inches_wire_and_tests_gas()
    {
        Panel();
        Click(At("[data-testid=service-section] .mud-expand-panel-header"));
        Change(At("input[data-testid=robot-ready]"), true);
        // Each button sets its own bit on top of robot ready (0b10), and STOP clears the wire bits
        // again.
        Until(() => Control == 0b10);
        Click(At("[data-testid=service-section] button", "FWD"));
        Until(() => Control == 0b10010);
        Click(At("[data-testid=service-section] button", "BACK"));
        Until(() => Control == 0b100010);
        Click(At("[data-testid=service-section] button", "STOP"));
        Until(() => Control == 0b10);
        Click(At("[data-testid=service-section] button", "OPEN"));
        Until(() => Control == 0b110);
    }

    [Fact]
    public void Welding_start_in_the_common_section_strikes_the_arc_and_the_live_cluster_shows_it()
    {
        Panel();
        Assert.Empty(_cut.FindAll("input[data-testid=gas]"));   // the gas test is in the service section here
        Driver.RobotReadySignal.Set(true);
        WeldingStart();
        // The live cluster shows a current between 200 and 299 A and "Arc on". The control word is
        // 0b11, robot ready 0b10 plus welding start 0b1.
        Eventually(() => Assert.Matches(@"(?s)Current\s*2\d\d\s*A.*Arc on", Text("[data-testid=live-cluster]")));
        Assert.Equal(0b11, Control);
    }
}

/*
 * Builds a MudBlazor control panel for one welding device entirely in code, with no markup.
 * OnParametersSet casts the Device parameter to FroniusIWaveWeldingMachine and keeps one
 * FroniusIWaveViewModel for that instance. The view model is disposed when the device instance
 * changes and again in Dispose. BuildRenderTree hands that view model to an Observable component,
 * whose child content renders a controls column, a setpoints column and a collapsible diagnostics
 * panel, each assembled from small RenderFragment helpers further down. User edits go through Set,
 * which writes to the view model and then calls StateHasChanged; status LED labels are ranked by
 * the local Sev table to pick chip order and colours.
 */
namespace EvraNix.WeldingMachine.Fronius.Ui.Components;

using MudBlazor;
using RocketWelder.SDK.Abstractions;
using RocketWelder.SDK.Devices.Welding;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvraNix.Observable.Blazor;

public partial class FroniusIWaveView : ComponentBase, IDisposable
{
    /// <summary>
    /// Only a FroniusIWaveWeldingMachine produces the panel; any other IDevice, or null, leaves _vm
    /// null and shows the error alert in RenderContent.
    /// </summary>
    [Parameter, EditorRequired]
    public IDevice Device { get; set; } = null!;

    /// <summary>
    /// Owned by this component: created in OnParametersSet, disposed there on device change and in
    /// Dispose. The render methods below RenderContent use _vm! because RenderContent's null check
    /// is the only route into them.
    /// </summary>
    private FroniusIWaveViewModel? _vm;
    /// <summary>
    /// Last device seen after the cast; used only for the reference comparison in OnParametersSet
    /// and as the Welder parameter of WelderLiveCluster and CommonWelderSection.
    /// </summary>
    private FroniusIWaveWeldingMachine? _welder;

    /// <summary>
    /// SVG markup strings passed as the Icon value of MudIcon and MudChip for section headers, the
    /// diagnostics title and the summary chips.
    /// </summary>
    private const string TuneIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17v2h6v-2H3zM3 5v2h10V5H3zm10 16v-2h8v-2h-8v-2h-2v6h2zM7 9v2H3v2h4v2h2V9H7zm14 4v-2H11v2h10zm-6-4h2V7h4V5h-4V3h-2v6z\"/>";
    private const string BoltIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M14.69,2.21L4.33,11.49c-0.64,0.58-0.28,1.65,0.58,1.73L13,14l-4.85,6.76c-0.22,0.31-0.19,0.74,0.08,1.01h0 c0.3,0.3,0.77,0.31,1.08,0.02l10.36-9.28c0.64-0.58,0.28-1.65-0.58-1.73L11,10l4.85-6.76c0.22-0.31,0.19-0.74-0.08-1.01l0,0 C15.47,1.93,15,1.92,14.69,2.21z\"/></g>";
    private const string MonitorIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M15.11,12.45L14,10.24l-3.11,6.21C10.73,16.79,10.38,17,10,17s-0.73-0.21-0.89-0.55L7.38,13H2v5c0,1.1,0.9,2,2,2h16 c1.1,0,2-0.9,2-2v-5h-6C15.62,13,15.27,12.79,15.11,12.45z\"/><path d=\"M20,4H4C2.9,4,2,4.9,2,6v5h6c0.38,0,0.73,0.21,0.89,0.55L10,13.76l3.11-6.21c0.34-0.68,1.45-0.68,1.790,0L16.62,11H22V6 C22,4.9,21.1,4,20,4z\"/></g></g>";
    private const string ErrorIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-2h2v2zm0-4h-2V7h2v6z\"/>";
    private const string WarningIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M1 21h22L12 2 1 21zm12-3h-2v-2h2v2zm0-4h-2v-4h2v4z\"/>";
    private const string ReadyIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>";

    /// <summary>
    /// Runs on every parameter update, so the reference check keeps the existing view model when
    /// the parent re-renders with the same device. Switching to another FroniusIWave machine
    /// disposes the old view model and builds a new one. Switching to any other device type yields
    /// null, so the view model is disposed and cleared. Going from one non-matching device to
    /// another compares null with null and returns early.
    /// </summary>
    protected override void OnParametersSet()
    {
        var welder = Device as FroniusIWaveWeldingMachine;
        if (ReferenceEquals(welder, _welder)) return;

        // Disposed before the field is overwritten; afterwards nothing else holds a reference to
        // the old view model.
        _vm?.Dispose();
        _welder = welder;
        // A null welder leaves _vm null, which RenderContent turns into the error alert.
        _vm = welder is null ? null : new FroniusIWaveViewModel(welder);
    }

    /// <summary>
    /// Source receives the current view model. ChildContent ignores the value Observable passes in
    /// and always calls RenderContent, which reads _vm itself.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Observable<FroniusIWaveViewModel>>(0);
        builder.AddComponentParameter(1, "Source", _vm);
        builder.AddComponentParameter(2, "ChildContent",
            (RenderFragment<FroniusIWaveViewModel>)(_ => RenderContent));
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        // Without a matching device, only an error alert is rendered and the method returns;
        // everything after this point may assume _vm and _welder are set.
        if (_vm is null)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Severity", Severity.Error);
            builder.AddComponentParameter(2, "Dense", true);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(c =>
                c.AddContent(0, "FroniusIWaveView requires an IWeldingMachine of type FroniusIWaveWeldingMachine.")));
            builder.CloseComponent();
            return;
        }

        // Sequence numbers keep rising after the early-return branch, so each call site in this
        // method has its own number for Blazor's diff to match on.
        builder.OpenComponent<WelderLiveCluster>(4);
        builder.AddComponentParameter(5, "Welder", _welder);
        builder.CloseComponent();

        // On a 12-column grid, controls and setpoints stack at full width (xs 12) and sit side by
        // side at 5 + 7 from md upward.
        builder.OpenComponent<MudGrid>(6);
        builder.AddComponentParameter(7, "Spacing", 3);
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(0);
            grid.AddComponentParameter(1, "xs", 12);
            grid.AddComponentParameter(2, "md", 5);
            grid.AddComponentParameter(3, "ChildContent", Paper(RenderControls));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(4);
            grid.AddComponentParameter(5, "xs", 12);
            grid.AddComponentParameter(6, "md", 7);
            grid.AddComponentParameter(7, "ChildContent", Paper(RenderSetpoints));
            grid.CloseComponent();
        }));
        builder.CloseComponent();

        // Diagnostics live in an expansion panel; its title carries the fault, warning or Ready
        // chip from RenderDiagnosticsTitle.
        builder.OpenComponent<MudExpansionPanels>(9);
        builder.AddComponentParameter(10, "Elevation", 0);
        builder.AddComponentParameter(11, "Class", "mt-3");
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(panels =>
        {
            panels.OpenComponent<MudExpansionPanel>(0);
            panels.AddComponentParameter(1, "TitleContent", (RenderFragment)RenderDiagnosticsTitle);
            panels.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderDiagnostics);
            panels.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Controls column: working-mode select with help text and a commanded-only notice, the shared
    /// welder section, service pulse buttons, and the wire-inching switches with a warning while
    /// inching is active.
    /// </summary>
    private void RenderControls(RenderTreeBuilder builder)
    {
        builder.AddContent(0, SectionHeader(TuneIcon, "Controls"));

        builder.OpenComponent<MudSelect<FroniusIWaveWorkingMode>>(1);
        // The select shows the view model's current mode. A pick goes through
        // OnWorkingModeChanged, then Set, then SetWorkingMode, and finally StateHasChanged.
        builder.AddComponentParameter(2, "Value", _vm!.CurrentWorkingMode);
        builder.AddComponentParameter(3, "ValueChanged",
            EventCallback.Factory.Create<FroniusIWaveWorkingMode>(this, OnWorkingModeChanged));
        builder.AddComponentParameter(4, "Label", "Working mode");
        builder.AddComponentParameter(5, "Variant", Variant.Outlined);
        builder.AddComponentParameter(6, "Margin", Margin.Dense);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(items =>
        {
            // Options come from the static SelectableWorkingModes list of (label, mode) pairs;
            // each pair becomes a MudSelectItem whose value is the mode and whose text is the
            // label.
            items.OpenComponent<ObservableForEach<(string, FroniusIWaveWorkingMode)>>(0);
            items.AddComponentParameter(1, "ItemsSource", FroniusIWaveViewModel.SelectableWorkingModes);
            items.AddComponentParameter(2, "ChildContent",
                (RenderFragment<(string Label, FroniusIWaveWorkingMode Mode)>)(m => item =>
                {
                    item.OpenComponent<MudSelectItem<FroniusIWaveWorkingMode>>(0);
                    item.AddComponentParameter(1, "Value", m.Mode);
                    item.AddComponentParameter(2, "ChildContent", (RenderFragment)(c => c.AddContent(0, m.Label)));
                    item.CloseComponent();
                }));
            items.CloseComponent();
        }));
        builder.CloseComponent();

        // Help text for the current mode from WorkingModeHelp; it is empty for modes that property
        // does not list.
        builder.AddContent(8, TextBlock(Typo.caption, "d-block mt-1", "opacity:0.75", WorkingModeHelp));

        // HasWorkingMode picks the notice: once a mode has been commanded, the text says it cannot
        // be confirmed by read-back; before that, it names the default characteristics mode.
        builder.OpenComponent<MudAlert>(9);
        builder.AddComponentParameter(10, "Severity", Severity.Info);
        builder.AddComponentParameter(11, "Dense", true);
        builder.AddComponentParameter(12, "Variant", Variant.Text);
        builder.AddComponentParameter(13, "Class", "mt-2 py-1");
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(c => c.AddContent(0,
            _vm.HasWorkingMode
                ? "Commanded-only — the Standard Image has no Working-mode read-back to confirm it."
                : "No mode commanded yet — 2-step characteristics is in effect by default.")));
        builder.CloseComponent();

        builder.OpenComponent<MudDivider>(15);
        builder.AddComponentParameter(16, "Class", "my-3");
        builder.CloseComponent();

        // ShowMode is false because the working mode is already chosen by the select at the top of
        // this column.
        builder.OpenComponent<CommonWelderSection>(17);
        builder.AddComponentParameter(18, "Welder", _welder);
        builder.AddComponentParameter(19, "ShowMode", false);
        builder.CloseComponent();

        builder.OpenComponent<MudDivider>(20);
        builder.AddComponentParameter(21, "Class", "my-3");
        builder.CloseComponent();

        builder.AddContent(22, TextBlock(Typo.overline, "d-block mb-2", null, "Service"));

        builder.OpenComponent<MudStack>(23);
        builder.AddComponentParameter(24, "Row", true);
        builder.AddComponentParameter(25, "Spacing", 2);
        builder.AddComponentParameter(26, "Wrap", Wrap.Wrap);
        builder.AddComponentParameter(27, "ChildContent", (RenderFragment)(row =>
        {
            // Each button calls a pulse method on the view model directly instead of going through
            // Set. The EventCallback is bound to this component, so the click still re-renders it.
            row.AddContent(0, ServiceButton("Error quit", () => { _vm!.PulseErrorQuit(); }));
            row.AddContent(1, ServiceButton("Torch blow out", () => { _vm!.PulseTorchBlowOut(); }));
        }));
        builder.CloseComponent();

        builder.AddContent(28, TextBlock(Typo.overline, "d-block mt-3 mb-1", null, "Wire inching"));

        builder.OpenComponent<MudStack>(29);
        builder.AddComponentParameter(30, "Row", true);
        builder.AddComponentParameter(31, "Spacing", 4);
        builder.AddComponentParameter(32, "Wrap", Wrap.Wrap);
        builder.AddComponentParameter(33, "ChildContent", (RenderFragment)(row =>
        {
            // Forward and backward are separate switches. Each write goes through Set, so the
            // switch state shown is whatever the view model holds after the assignment.
            row.OpenComponent<MudSwitch<bool>>(0);
            row.AddComponentParameter(1, "Value", _vm!.WireForward);
            row.AddComponentParameter(2, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, v => Set(() => _vm!.WireForward = v)));
            row.AddComponentParameter(3, "Color", Color.Primary);
            row.AddComponentParameter(4, "Label", "Wire forward");
            row.CloseComponent();

            row.OpenComponent<MudSwitch<bool>>(5);
            row.AddComponentParameter(6, "Value", _vm!.WireBackward);
            row.AddComponentParameter(7, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, v => Set(() => _vm!.WireBackward = v)));
            row.AddComponentParameter(8, "Color", Color.Primary);
            row.AddComponentParameter(9, "Label", "Wire backward");
            row.CloseComponent();
        }));
        builder.CloseComponent();

        // Shown while the view model reports inching, as a reminder that the wire keeps feeding
        // until the switch is turned off.
        if (_vm.IsInching)
        {
            builder.OpenComponent<MudAlert>(34);
            builder.AddComponentParameter(35, "Severity", Severity.Warning);
            builder.AddComponentParameter(36, "Dense", true);
            builder.AddComponentParameter(37, "Variant", Variant.Text);
            builder.AddComponentParameter(38, "Class", "mt-1 py-1");
            builder.AddComponentParameter(39, "ChildContent", (RenderFragment)(c =>
                c.AddContent(0, "Wire is feeding — switch off to stop.")));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Setpoints column: the job number field is always shown, each slider only when its Show flag
    /// on the view model is set, and the welding speed slider always comes last. Example: a wire
    /// feed speed of 8.5 appears as "8.50 m/min" on a 0–30 slider with step 0.1.
    /// </summary>
    private void RenderSetpoints(RenderTreeBuilder builder)
    {
        builder.AddContent(0, SectionHeader(BoltIcon, "Setpoints"));

        // The job number is an int in the range 0 to 1000 with step 1; MudNumericField keeps typed
        // input inside those bounds.
        builder.OpenComponent<MudNumericField<int>>(1);
        builder.AddComponentParameter(2, "Value", _vm!.JobNumber);
        builder.AddComponentParameter(3, "ValueChanged",
            EventCallback.Factory.Create<int>(this, v => Set(() => _vm!.JobNumber = v)));
        builder.AddComponentParameter(4, "Label", "Job number");
        builder.AddComponentParameter(5, "Min", 0);
        builder.AddComponentParameter(6, "Max", 1000);
        builder.AddComponentParameter(7, "Step", 1);
        builder.AddComponentParameter(8, "Variant", Variant.Outlined);
        builder.AddComponentParameter(9, "Margin", Margin.Dense);
        builder.AddComponentParameter(10, "Class", "mb-3");
        builder.AddComponentParameter(11, "Style", "max-width:160px");
        builder.CloseComponent();

        if (_vm.ShowWireFeedSetpoint)
            builder.AddContent(12, SetpointSlider("Wire feed speed", "m/min", "F2", _vm.WireFeedSpeedSetpointMMin, 0f, 30f, 0.1f,
                v => _vm!.WireFeedSpeedSetpointMMin = v));

        if (_vm.ShowPowerCorrection)
            builder.AddContent(13, CorrectionSlider("Power correction", _vm.PowerCorrection,
                v => _vm!.PowerCorrection = v));

        if (_vm.ShowArcLengthCorrection)
            builder.AddContent(14, CorrectionSlider("Arc length correction", _vm.ArcLengthCorrection,
                v => _vm!.ArcLengthCorrection = v));

        // Welding voltage slider runs from 10 to 50 V in 0.1 steps and shows one decimal, e.g.
        // 24.5 becomes "24.5 V".
        if (_vm.ShowVoltageSetpoint)
            builder.AddContent(15, SetpointSlider("Welding voltage", "V", "F1", _vm.WeldingVoltageSetpointV, 10f, 50f, 0.1f,
                v => _vm!.WeldingVoltageSetpointV = v));

        if (_vm.ShowPulseDynamicCorrection)
            builder.AddContent(16, CorrectionSlider("Pulse/dynamic correction", _vm.PulseDynamicCorrection,
                v => _vm!.PulseDynamicCorrection = v));

        if (_vm.ShowDynamic)
            builder.AddContent(17, CorrectionSlider("Dynamic", _vm.Dynamic,
                v => _vm!.Dynamic = v));

        // Shown when the view model reports that the mode has none of the mode-dependent
        // setpoints; the welding speed slider below still appears.
        if (_vm.ShowNoSetpointsHint)
            builder.AddContent(18, TextBlock(Typo.caption, "d-block mb-3", "opacity:0.6",
                "No tunable command values in this working mode."));

        // Welding speed does not depend on any Show flag: 0–1000 cm/min in steps of 1, shown with
        // one decimal.
        builder.AddContent(19, SetpointSlider("Welding speed", "cm/min", "F1", _vm.WeldingSpeedCmMin, 0f, 1000f, 1f,
            v => _vm!.WeldingSpeedCmMin = v));
    }

    /// <summary>
    /// Title row: icon and caption, then a MudSpacer that pushes the summary chip to the right end.
    /// Faults take priority over warnings, and the Ready chip shows only when both counts are zero.
    /// </summary>
    private void RenderDiagnosticsTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(3, "Spacing", 2);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudIcon>(0);
            title.AddComponentParameter(1, "Icon", MonitorIcon);
            title.AddComponentParameter(2, "Size", Size.Small);
            title.CloseComponent();

            title.AddContent(3, TextBlock(Typo.subtitle2, null, null, "Status & diagnostics"));

            title.OpenComponent<MudSpacer>(4);
            title.CloseComponent();

            // Pluralised by count: 1 gives "1 fault" and 3 give "3 faults". With 2 faults and 1
            // warning only the red "2 faults" chip appears.
            if (ActiveFaults > 0)
                title.AddContent(5, StatusChip(Color.Error, Variant.Filled, ErrorIcon,
                    $"{ActiveFaults} fault{(ActiveFaults > 1 ? "s" : "")}"));
            else if (ActiveWarnings > 0)
                title.AddContent(6, StatusChip(Color.Warning, Variant.Filled, WarningIcon,
                    $"{ActiveWarnings} warning{(ActiveWarnings > 1 ? "s" : "")}"));
            else
                title.AddContent(7, StatusChip(Color.Success, Variant.Text, ReadyIcon, "Ready"));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Body of the diagnostics panel: one chip per status LED in Ordered order, then a
    /// decoded-status table and an actual-values table, each rendered only when it has something to
    /// show.
    /// </summary>
    private void RenderDiagnostics(RenderTreeBuilder builder)
    {
        builder.AddContent(0, TextBlock(Typo.overline, "d-block mb-1", null, "Flags"));

        builder.OpenComponent<MudStack>(1);
        builder.AddComponentParameter(2, "Row", true);
        builder.AddComponentParameter(3, "Wrap", Wrap.Wrap);
        builder.AddComponentParameter(4, "Spacing", 1);
        builder.AddComponentParameter(5, "Class", "mb-3");
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(flags =>
        {
            foreach (var (label, on) in Ordered)
            {
                // Active flags with severity 1 or 2 are Filled, active info flags are Text and
                // inactive flags are Outlined. Example: "Wire stick" on gives Filled with the
                // warning colour, and "Warning" off gives Outlined with the default colour.
                var variant = on && Sev(label) > 0 ? Variant.Filled : on ? Variant.Text : Variant.Outlined;
                flags.OpenComponent<MudChip<string>>(0);
                flags.AddComponentParameter(1, "Size", Size.Small);
                flags.AddComponentParameter(2, "Color", LedColor(label, on));
                flags.AddComponentParameter(3, "Variant", variant);
                flags.AddComponentParameter(4, "ChildContent", (RenderFragment)(c => c.AddContent(0, label)));
                flags.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // The decoded table appears once any of the four labels holds a real value, not a dash;
        // labels still missing show their dash inside the table.
        if (HasDecoded)
        {
            builder.AddContent(7, TextBlock(Typo.overline, "d-block mb-1", null, "Decoded status"));
            builder.AddContent(8, ValueTable("mb-2",
                TableRow("Function status", _vm!.FunctionStatusLabel),
                TableRow("Safety status", _vm.SafetyStatusLabel),
                TableRow("Process", _vm.ProcessLabel),
                TableRow("Active process line", _vm.ActiveProcesslineLabel)));
        }

        // Each missing actual value renders as "—" through Fmt or FmtInt, so an unreported reading
        // is never shown as 0.
        if (HasActuals)
        {
            builder.AddContent(9, TextBlock(Typo.overline, "d-block mb-1", null, "Actual values"));
            builder.AddContent(10, ValueTable(null,
                TableRow("Motor current M1", Fmt(_vm!.MotorCurrentM1A, "F2") + " A"),
                TableRow("Motor current M2", Fmt(_vm.MotorCurrentM2A, "F2") + " A"),
                TableRow("Motor current M3", Fmt(_vm.MotorCurrentM3A, "F2") + " A"),
                TableRow("Resistance", Fmt(_vm.ResistanceMOhm, "F1") + " mΩ"),
                TableRow("Wire position", Fmt(_vm.WirePositionMm, "F2") + " mm"),
                TableRow("Wire buffer level", FmtInt(_vm.WireBufferLevelPct) + " %"),
                TableRow("Error number", FmtInt(_vm.ErrorNumber)),
                TableRow("Warning number", FmtInt(_vm.WarningNumber))));
        }

        // A single caption replaces both tables when neither has data.
        if (!HasDecoded && !HasActuals)
            builder.AddContent(11, TextBlock(Typo.caption, null, "opacity:0.6", "No actual values reported."));
    }

    /// <summary>
    /// Wraps content in an outlined MudPaper with pa-4 padding; used for both grid columns.
    /// </summary>
    private static RenderFragment Paper(RenderFragment content) => builder =>
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Outlined", true);
        builder.AddComponentParameter(2, "Class", "pa-4");
        builder.AddComponentParameter(3, "ChildContent", content);
        builder.CloseComponent();
    };

    /// <summary>
    /// Icon and bold subtitle1 title in one centred row with mb-3 below it.
    /// </summary>
    private static RenderFragment SectionHeader(string icon, string title) => builder =>
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(3, "Spacing", 1);
        builder.AddComponentParameter(4, "Class", "mb-3");
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudIcon>(0);
            header.AddComponentParameter(1, "Icon", icon);
            header.AddComponentParameter(2, "Size", Size.Small);
            header.CloseComponent();

            header.OpenComponent<MudText>(3);
            header.AddComponentParameter(4, "Typo", Typo.subtitle1);
            header.AddComponentParameter(5, "ChildContent", (RenderFragment)(c =>
            {
                c.OpenElement(0, "strong");
                c.AddContent(1, title);
                c.CloseElement();
            }));
            header.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Class and Style are added only when non-null, so MudText keeps its own defaults otherwise.
    /// Their sequence numbers stay fixed whether or not the parameter is emitted.
    /// </summary>
    private static RenderFragment TextBlock(Typo typo, string? cssClass, string? style, string text) => builder =>
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", typo);
        if (cssClass is not null) builder.AddComponentParameter(2, "Class", cssClass);
        if (style is not null) builder.AddComponentParameter(3, "Style", style);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(c => c.AddContent(0, text)));
        builder.CloseComponent();
    };

    /// <summary>
    /// An instance method, unlike its static neighbours, because the EventCallback needs this
    /// component as receiver.
    /// </summary>
    private RenderFragment ServiceButton(string text, Action onClick) => builder =>
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Size", Size.Small);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(c => c.AddContent(0, text)));
        builder.CloseComponent();
    };

    /// <summary>
    /// Small MudChip with colour, variant and leading icon; used for the fault, warning and Ready
    /// summary.
    /// </summary>
    private static RenderFragment StatusChip(Color color, Variant variant, string icon, string text) => builder =>
    {
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddComponentParameter(1, "Size", Size.Small);
        builder.AddComponentParameter(2, "Color", color);
        builder.AddComponentParameter(3, "Variant", variant);
        builder.AddComponentParameter(4, "Icon", icon);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(c => c.AddContent(0, text)));
        builder.CloseComponent();
    };

    /// <summary>
    /// Each row fragment is rendered inside one tbody of a dense, borderless MudSimpleTable with a
    /// transparent background. Passing no rows gives an empty tbody.
    /// </summary>
    private static RenderFragment ValueTable(string? cssClass, params RenderFragment[] rows) => builder =>
    {
        builder.OpenComponent<MudSimpleTable>(0);
        builder.AddComponentParameter(1, "Dense", true);
        builder.AddComponentParameter(2, "Bordered", false);
        builder.AddComponentParameter(3, "Style", "background:transparent");
        if (cssClass is not null) builder.AddComponentParameter(4, "Class", cssClass);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(table =>
        {
            table.OpenElement(0, "tbody");
            foreach (var row in rows)
                table.AddContent(1, row);
            table.CloseElement();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Two-cell row: the name on the left and the value right-aligned.
    /// </summary>
    private static RenderFragment TableRow(string name, string value) => builder =>
    {
        builder.OpenElement(0, "tr");
        builder.OpenElement(1, "td");
        builder.AddContent(2, name);
        builder.CloseElement();
        builder.OpenElement(3, "td");
        builder.AddAttribute(4, "align", "right");
        builder.AddContent(5, value);
        builder.CloseElement();
        builder.CloseElement();
    };

    // --- command helpers ---------------------------------------------------
    // Parameter-reporting setters (Working mode) explicitly re-render.

    private void Set(Action apply)
    {
        // apply runs before StateHasChanged so the re-render reads the value just written to the
        // view model.
        apply();
        StateHasChanged();
    }

    /// <summary>
    /// Working-mode picks reach the view model only through SetWorkingMode, wrapped in Set.
    /// </summary>
    private void OnWorkingModeChanged(FroniusIWaveWorkingMode mode)
        => Set(() => _vm!.SetWorkingMode(mode));

    /// <summary>
    /// A null _vm makes the switch input null, which falls to the discard arm and yields an empty
    /// string, as does any mode not listed.
    /// </summary>
    private string WorkingModeHelp => _vm?.CurrentWorkingMode switch
    {
        FroniusIWaveWorkingMode.InternalParameterSelection => "The power source panel owns the process/parameter selection — including TIG.",
        FroniusIWaveWorkingMode.SpecialTwoStepCharacteristics => "Special 2-step characteristics. Characteristic ID in the Job number field also selects the process.",
        FroniusIWaveWorkingMode.Job => "Runs a stored job. Select it with the Job number field.",
        FroniusIWaveWorkingMode.TwoStepCharacteristic => "2-step characteristics. The characteristic ID also defines the welding process (incl. TIG).",
        FroniusIWaveWorkingMode.MigStandardManualTwoStep => "Manual MIG/MAG: wire feed, welding voltage and dynamic are set independently.",
        FroniusIWaveWorkingMode.Idle => "Power source idle — no welding.",
        FroniusIWaveWorkingMode.StopCoolantPump => "Stops the coolant pump (service).",
        FroniusIWaveWorkingMode.RlMeasurement => "Measures welding-circuit resistance / inductance (service).",
        _ => string.Empty
    };

    // --- status LEDs (severity-first ordering + gated tones) ---------------
    // 0=info 1=warning 2=error. Ordering/tones are UI-owned, not read
    // from an authoritative wire colour.

    private static int Sev(string label) => label switch
    {
        "System not ready" or "Cmd value out of range" or "Correction out of range" or "Limit signal" => 2,
        "Warning" or "Wire stick" or "Collisionbox active" => 1,
        _ => 0
    };

    /// <summary>
    /// Sort key is the severity for active flags and -1 for inactive ones. Active faults come
    /// first, then warnings, then info, then everything off. OrderByDescending is stable, so ties
    /// keep the view model's order. Example: [A off, "Wire stick" on, "Limit signal" on, B on]
    /// becomes Limit signal, Wire stick, B, A. Labels not named in Sev count as 0.
    /// </summary>
    private IEnumerable<(string Label, bool On)> Ordered =>
        _vm!.StatusLeds.OrderByDescending(x => x.On ? Sev(x.Label) : -1).ThenByDescending(x => x.On);

    /// <summary>
    /// Counts only active flags of severity 2; a null view model gives 0. ActiveWarnings below does
    /// the same for severity 1.
    /// </summary>
    private int ActiveFaults => _vm?.StatusLeds.Count(x => x.On && Sev(x.Label) == 2) ?? 0;
    private int ActiveWarnings => _vm?.StatusLeds.Count(x => x.On && Sev(x.Label) == 1) ?? 0;

    /// <summary>
    /// Inactive flags are always Default whatever their severity. Active info flags show Success.
    /// </summary>
    private Color LedColor(string label, bool on) =>
        !on ? Color.Default : Sev(label) switch
        {
            1 => Color.Warning,
            2 => Color.Error,
            _ => Color.Success
        };

    /// <summary>
    /// Null, whitespace and the em dash all count as no value.
    /// </summary>
    private static bool IsDash(string? s) => string.IsNullOrWhiteSpace(s) || s == "—";
    /// <summary>
    /// True when at least one of the four decoded labels holds a real value.
    /// </summary>
    private bool HasDecoded =>
        _vm is not null && (!IsDash(_vm.FunctionStatusLabel) || !IsDash(_vm.SafetyStatusLabel) || !IsDash(_vm.ProcessLabel) || !IsDash(_vm.ActiveProcesslineLabel));
    /// <summary>
    /// Each ?? chain yields its first non-null member, so the test passes when any reading is
    /// present. The floats and ints are checked in separate chains because float? and int? cannot
    /// mix in one chain. Example: only ErrorNumber = 5 gives null for the first chain, 5 for the
    /// second, so the result is true.
    /// </summary>
    private bool HasActuals => _vm is not null
        && ((_vm.MotorCurrentM1A ?? _vm.MotorCurrentM2A ?? _vm.MotorCurrentM3A ?? _vm.ResistanceMOhm ?? _vm.WirePositionMm) is not null
            || (_vm.WireBufferLevelPct ?? _vm.ErrorNumber ?? _vm.WarningNumber) is not null);
    // One row per process signal — null means "not reported", which must
    // read as a dash rather than a misleading "0".
    private static string Fmt(float? v, string format) => v?.ToString(format) ?? "—";
    /// <summary>
    /// Integers are printed without formatting and null becomes "—". Fmt above does the same for
    /// floats with a format such as "F2", e.g. 1.234 becomes "1.23" using the current culture's
    /// decimal separator.
    /// </summary>
    private static string FmtInt(int? v) => v?.ToString() ?? "—";

    /// <summary>
    /// Correction sliders take their range and step from the view model's CorrectionMin,
    /// CorrectionMax and CorrectionStep constants, and show the value with one decimal and no unit.
    /// Each drag step goes through Set, so the view model may change the value before the next
    /// render.
    /// </summary>
    private RenderFragment CorrectionSlider(string label, float value, Action<float> set) => __builder =>
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "mb-3");
        __builder.AddContent(2, Row(label, $"{value:F1}"));
        __builder.OpenComponent<MudSlider<float>>(3);
        __builder.AddComponentParameter(4, "Value", value);
        __builder.AddComponentParameter(5, "ValueChanged",
            EventCallback.Factory.Create<float>(this, v => Set(() => set(v))));
        __builder.AddComponentParameter(6, "Min", FroniusIWaveViewModel.CorrectionMin);
        __builder.AddComponentParameter(7, "Max", FroniusIWaveViewModel.CorrectionMax);
        __builder.AddComponentParameter(8, "Step", FroniusIWaveViewModel.CorrectionStep);
        __builder.AddComponentParameter(9, "Color", Color.Primary);
        __builder.CloseComponent();
        __builder.CloseElement();
    };

    // Slider row for the function-parameter set-points (value shown always).
    private RenderFragment SetpointSlider(string label, string unit, string format, float value, float min, float max, float step, Action<float> set) => __builder =>
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "mb-3");
        // Header text is the value in the given format plus the unit, e.g. 12.34 with "F1" and
        // "cm/min" becomes "12.3 cm/min".
        __builder.AddContent(2, Row(label, value.ToString(format) + " " + unit));
        __builder.OpenComponent<MudSlider<float>>(3);
        __builder.AddComponentParameter(4, "Value", value);
        __builder.AddComponentParameter(5, "ValueChanged",
            EventCallback.Factory.Create<float>(this, v => Set(() => set(v))));
        __builder.AddComponentParameter(6, "Min", min);
        __builder.AddComponentParameter(7, "Max", max);
        __builder.AddComponentParameter(8, "Step", step);
        __builder.AddComponentParameter(9, "Color", Color.Primary);
        __builder.CloseComponent();
        __builder.CloseElement();
    };

    /// <summary>
    /// Label on the left and value on the right, pushed apart by SpaceBetween. tabular-nums gives
    /// every digit the same width, so the value text keeps its width while the slider moves.
    /// </summary>
    private RenderFragment Row(string label, string valueText) => __builder =>
    {
        __builder.OpenComponent<MudStack>(0);
        __builder.AddComponentParameter(1, "Row", true);
        __builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        __builder.AddComponentParameter(3, "Justify", Justify.SpaceBetween);
        __builder.AddComponentParameter(4, "Spacing", 1);
        __builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<MudText>(0);
            row.AddComponentParameter(1, "Typo", Typo.body2);
            row.AddComponentParameter(2, "ChildContent", (RenderFragment)(c => c.AddContent(0, label)));
            row.CloseComponent();

            row.OpenComponent<MudText>(3);
            row.AddComponentParameter(4, "Typo", Typo.body2);
            row.AddComponentParameter(5, "Style", "font-variant-numeric:tabular-nums;font-weight:600");
            row.AddComponentParameter(6, "ChildContent", (RenderFragment)(c => c.AddContent(0, valueText)));
            row.CloseComponent();
        }));
        __builder.CloseComponent();
    };

    /// <summary>
    /// Releases the current view model, if there is one; a device swap has already disposed any
    /// earlier one in OnParametersSet.
    /// </summary>
    public void Dispose() => _vm?.Dispose();
}

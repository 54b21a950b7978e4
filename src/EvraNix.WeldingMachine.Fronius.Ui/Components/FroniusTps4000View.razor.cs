/*
 * Renders the control panel for a Fronius TPS 4000 device and owns the view-model that drives it.
 * On each parameter set, OnParametersSet checks whether Device is a FroniusWeldingMachine_TPS4000
 * and builds a new FroniusTps4000ViewModel only when that device object changes. BuildRenderTree
 * wraps everything in an Observable bound to that view-model: a live cluster on top, then a
 * controls column with the mode selector and common welder controls, and a setpoints column. The
 * setpoints column shows sliders only when the view-model allows it. Slider edits write through
 * setter delegates and then request a re-render, while mode changes go through SetMode. The
 * view-model is disposed when the device changes and when the component is disposed.
 */
using EvraNix.WeldingMachine.Fronius.CanOpen;
using EvraNix.Observable.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using RocketWelder.SDK.Abstractions;
using RocketWelder.SDK.Devices.Welding;

namespace EvraNix.WeldingMachine.Fronius.Ui.Components;

/// <summary>
/// Fronius TPS 4000 CAN interface ("weld mode"). An operating-mode selector
/// (synergic / job / manual / internal) with mode-conditional setpoint sliders, plus the
/// live welder cluster and the common welder controls. This component builds and disposes
/// the view-model.
/// </summary>
public class FroniusTps4000View : ComponentBase, IDisposable
{
    /// <summary>
    /// Created in OnParametersSet and read by every render branch; null means the Device parameter
    /// is not a TPS 4000.
    /// </summary>
    private FroniusTps4000ViewModel? _vm;
    /// <summary>
    /// Kept only to detect, by reference, whether the Device parameter now points at a different
    /// welder than the one the current view-model was built from.
    /// </summary>
    private FroniusWeldingMachine_TPS4000? _welder;

    /// <summary>
    /// Any IDevice is accepted, but only a FroniusWeldingMachine_TPS4000 produces controls; any
    /// other device renders the error alert instead.
    /// </summary>
    [Parameter, EditorRequired] public IDevice Device { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The Observable wrapper receives the view-model as Source. The child content below reads
        // the _vm field directly rather than its context argument, so it always reflects the
        // latest view-model.
        builder.OpenComponent<Observable<FroniusTps4000ViewModel>>(0);
        builder.AddComponentParameter(1, "Source", _vm);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment<FroniusTps4000ViewModel>)(context => b =>
        {
            // With no view-model, for example when Device is another device type, only the error
            // alert is rendered and nothing else is built.
            if (_vm is null)
            {
                b.OpenComponent<MudAlert>(0);
                b.AddComponentParameter(1, nameof(MudAlert.Severity), Severity.Error);
                b.AddComponentParameter(2, nameof(MudAlert.Dense), true);
                b.AddAttribute(3, nameof(MudAlert.ChildContent), (RenderFragment)(t => t.AddContent(0, "FroniusTps4000View requires a FroniusWeldingMachine_TPS4000.")));
                b.CloseComponent();
                return;
            }

            // The live cluster sits above the grid and gets the view-model's welder, not the raw
            // Device parameter.
            b.OpenComponent<WelderLiveCluster>(4);
            b.AddComponentParameter(5, "Welder", _vm.Welder);
            b.CloseComponent();

            // Two columns share the 12-unit grid: controls take 5 and setpoints take 7 from the md
            // breakpoint up. Below that breakpoint each column takes all 12 and they stack.
            b.OpenComponent<MudGrid>(6);
            b.AddComponentParameter(7, nameof(MudGrid.Spacing), 3);
            b.AddAttribute(8, nameof(MudGrid.ChildContent), (RenderFragment)(g =>
            {
                // Controls column
                g.OpenComponent<MudItem>(0);
                g.AddComponentParameter(1, nameof(MudItem.xs), 12);
                g.AddComponentParameter(2, nameof(MudItem.md), 5);
                g.AddAttribute(3, nameof(MudItem.ChildContent), (RenderFragment)(i =>
                {
                    i.OpenComponent<MudPaper>(0);
                    i.AddComponentParameter(1, nameof(MudPaper.Outlined), true);
                    i.AddComponentParameter(2, nameof(MudPaper.Class), "pa-4");
                    i.AddAttribute(3, nameof(MudPaper.ChildContent), (RenderFragment)(p =>
                    {
                        p.OpenComponent<MudStack>(0);
                        p.AddComponentParameter(1, nameof(MudStack.Row), true);
                        p.AddComponentParameter(2, nameof(MudStack.AlignItems), AlignItems.Center);
                        p.AddComponentParameter(3, nameof(MudStack.Spacing), 1);
                        p.AddComponentParameter(4, nameof(MudStack.Class), "mb-3");
                        p.AddAttribute(5, nameof(MudStack.ChildContent), (RenderFragment)(h =>
                        {
                            h.OpenComponent<MudIcon>(0);
                            h.AddComponentParameter(1, nameof(MudIcon.Icon), Icons.Material.Filled.Tune);
                            h.AddComponentParameter(2, nameof(MudIcon.Size), Size.Small);
                            h.CloseComponent();
                            h.OpenComponent<MudText>(3);
                            h.AddComponentParameter(4, nameof(MudText.Typo), Typo.subtitle1);
                            h.AddAttribute(5, nameof(MudText.ChildContent), (RenderFragment)(t => t.AddMarkupContent(0, "<strong>Controls</strong>")));
                            h.CloseComponent();
                        }));
                        p.CloseComponent();

                        // The selector shows CurrentMode and routes picks to OnModeChanged, so the
                        // value is only changed by the view-model and never by the select itself.
                        p.OpenComponent<MudSelect<FroniusBetriebsart>>(6);
                        p.AddComponentParameter(7, nameof(MudSelect<FroniusBetriebsart>.Value), _vm.CurrentMode);
                        p.AddComponentParameter(8, nameof(MudSelect<FroniusBetriebsart>.ValueChanged),
                            EventCallback.Factory.Create<FroniusBetriebsart>(this, OnModeChanged));
                        p.AddComponentParameter(9, nameof(MudSelect<FroniusBetriebsart>.Label), "Operating mode");
                        p.AddComponentParameter(10, nameof(MudSelect<FroniusBetriebsart>.Variant), Variant.Outlined);
                        p.AddComponentParameter(11, nameof(MudSelect<FroniusBetriebsart>.Margin), Margin.Dense);
                        // Disabling the selector while WeldingOn is true stops mode changes
                        // mid-weld from the UI; the warning text further down switches to match.
                        p.AddComponentParameter(12, nameof(MudSelect<FroniusBetriebsart>.Disabled), _vm.WeldingOn);
                        p.AddAttribute(13, nameof(MudSelect<FroniusBetriebsart>.ChildContent), (RenderFragment)(s =>
                        {
                            // Each entry of SelectableModes is a (label, mode) tuple; the option
                            // shows the label and carries the mode as its value.
                            s.OpenComponent<ObservableForEach<(string, FroniusBetriebsart)>>(0);
                            s.AddComponentParameter(1, "ItemsSource", FroniusTps4000ViewModel.SelectableModes);
                            s.AddComponentParameter(2, "ChildContent", (RenderFragment<(string Label, FroniusBetriebsart Mode)>)(m => o =>
                            {
                                o.OpenComponent<MudSelectItem<FroniusBetriebsart>>(0);
                                o.AddComponentParameter(1, nameof(MudSelectItem<FroniusBetriebsart>.Value), m.Mode);
                                o.AddAttribute(2, nameof(MudSelectItem<FroniusBetriebsart>.ChildContent), (RenderFragment)(t => t.AddContent(0, m.Label)));
                                o.CloseComponent();
                            }));
                            s.CloseComponent();
                        }));
                        p.CloseComponent();

                        p.OpenComponent<MudText>(14);
                        p.AddComponentParameter(15, nameof(MudText.Typo), Typo.caption);
                        p.AddComponentParameter(16, nameof(MudText.Class), "d-block mt-1");
                        p.AddComponentParameter(17, nameof(MudText.Style), "opacity:0.75");
                        // The caption text comes from ModeHelp, so it follows the currently
                        // selected mode on each render.
                        p.AddAttribute(18, nameof(MudText.ChildContent), (RenderFragment)(t => t.AddContent(0, ModeHelp)));
                        p.CloseComponent();

                        p.OpenComponent<MudAlert>(19);
                        p.AddComponentParameter(20, nameof(MudAlert.Severity), Severity.Warning);
                        p.AddComponentParameter(21, nameof(MudAlert.Dense), true);
                        p.AddComponentParameter(22, nameof(MudAlert.Variant), Variant.Text);
                        p.AddComponentParameter(23, nameof(MudAlert.Class), "mt-2 py-1");
                        // One alert, two messages: the locked-while-welding text when WeldingOn is
                        // true, otherwise the commanded-only text.
                        p.AddAttribute(24, nameof(MudAlert.ChildContent), (RenderFragment)(t => t.AddContent(0, _vm.WeldingOn
                            ? "Mode is locked while welding — no readback to confirm a mid-weld change."
                            : "Commanded-only — no readback to confirm the welder accepted this mode.")));
                        p.CloseComponent();

                        p.OpenComponent<MudDivider>(25);
                        p.AddComponentParameter(26, nameof(MudDivider.Class), "my-3");
                        p.CloseComponent();

                        // ShowMode is false because the mode selector above already covers
                        // operating mode.
                        p.OpenComponent<CommonWelderSection>(27);
                        p.AddComponentParameter(28, "Welder", _vm.Welder);
                        p.AddComponentParameter(29, "ShowMode", false);
                        p.CloseComponent();
                    }));
                    i.CloseComponent();
                }));
                g.CloseComponent();

                // Setpoints column
                g.OpenComponent<MudItem>(4);
                g.AddComponentParameter(5, nameof(MudItem.xs), 12);
                g.AddComponentParameter(6, nameof(MudItem.md), 7);
                g.AddAttribute(7, nameof(MudItem.ChildContent), (RenderFragment)(i =>
                {
                    i.OpenComponent<MudPaper>(0);
                    i.AddComponentParameter(1, nameof(MudPaper.Outlined), true);
                    i.AddComponentParameter(2, nameof(MudPaper.Class), "pa-4");
                    i.AddAttribute(3, nameof(MudPaper.ChildContent), (RenderFragment)(p =>
                    {
                        p.OpenComponent<MudStack>(0);
                        p.AddComponentParameter(1, nameof(MudStack.Row), true);
                        p.AddComponentParameter(2, nameof(MudStack.AlignItems), AlignItems.Center);
                        p.AddComponentParameter(3, nameof(MudStack.Spacing), 1);
                        p.AddComponentParameter(4, nameof(MudStack.Class), "mb-3");
                        p.AddAttribute(5, nameof(MudStack.ChildContent), (RenderFragment)(h =>
                        {
                            h.OpenComponent<MudIcon>(0);
                            h.AddComponentParameter(1, nameof(MudIcon.Icon), Icons.Material.Rounded.Bolt);
                            h.AddComponentParameter(2, nameof(MudIcon.Size), Size.Small);
                            h.CloseComponent();
                            h.OpenComponent<MudText>(3);
                            h.AddComponentParameter(4, nameof(MudText.Typo), Typo.subtitle1);
                            h.AddAttribute(5, nameof(MudText.ChildContent), (RenderFragment)(t => t.AddMarkupContent(0, "<strong>Setpoints</strong>")));
                            h.CloseComponent();
                        }));
                        p.CloseComponent();

                        // Sliders appear only when the view-model reports ShowSetpoints. Otherwise
                        // the column falls through to the single placeholder line at the end.
                        if (_vm.ShowSetpoints)
                        {
                            // Float properties use Slider, and each setter lambda writes straight
                            // into the view-model. The min, max and step come from the
                            // view-model's constants, not from the range text shown in the
                            // details.
                            p.AddContent(6, Slider("Welding power", "%", "F0", _vm.WeldingPower, FroniusTps4000ViewModel.PowerMin, FroniusTps4000ViewModel.PowerMax, FroniusTps4000ViewModel.PowerStep,
                                v => _vm.WeldingPower = v,
                                "Synergic single-knob working point — sets wire feed, voltage and current together.",
                                "Register 0x6411:01 · range 0…100 % · 0 % = no power."));
                            p.AddContent(7, Slider("Arc length correction", "%", "F0", _vm.ArcLengthCorrection, FroniusTps4000ViewModel.ArcCorrMin, FroniusTps4000ViewModel.ArcCorrMax, FroniusTps4000ViewModel.ArcCorrStep,
                                v => _vm.ArcLengthCorrection = v,
                                "Trims arc length / voltage — − shorter, colder arc; + longer, hotter arc.",
                                "Register 0x6411:02 · range −30…+30 % · 0 % = neutral."));

                            p.OpenComponent<MudText>(8);
                            p.AddComponentParameter(9, nameof(MudText.Typo), Typo.overline);
                            p.AddComponentParameter(10, nameof(MudText.Class), "d-block mt-4 mb-1");
                            p.AddAttribute(11, nameof(MudText.ChildContent), (RenderFragment)(t => t.AddContent(0, "Arc shaping")));
                            p.CloseComponent();

                            // Its hint comes from DynamicsHint, so the same slider is described as
                            // pulse correction in pulsed synergic mode and as dynamic correction
                            // otherwise.
                            p.AddContent(12, Slider("Dynamics", "%", "F1", _vm.Dynamics, FroniusTps4000ViewModel.DynamicsMin, FroniusTps4000ViewModel.DynamicsMax, FroniusTps4000ViewModel.DynamicsStep,
                                v => _vm.Dynamics = v,
                                DynamicsHint,
                                "Register 0x6411:03 · range −5…+5 % · 0 % = neutral."));
                            // BurnbackMs is a double, so it needs SliderD; the float Slider cannot
                            // take it.
                            p.AddContent(13, SliderD("Burnback", "ms", "F0", _vm.BurnbackMs, FroniusTps4000ViewModel.BurnbackMinMs, FroniusTps4000ViewModel.BurnbackMaxMs, FroniusTps4000ViewModel.BurnbackStepMs,
                                v => _vm.BurnbackMs = v,
                                "Wire burn-back time after the wire stops — stops it freezing in the puddle.",
                                "Register 0x6411:04 · range −200…+200 ms · 0 ms = neutral."));

                            p.OpenComponent<MudAlert>(14);
                            p.AddComponentParameter(15, nameof(MudAlert.Severity), Severity.Warning);
                            p.AddComponentParameter(16, nameof(MudAlert.Dense), true);
                            p.AddComponentParameter(17, nameof(MudAlert.Variant), Variant.Text);
                            p.AddComponentParameter(18, nameof(MudAlert.Class), "mt-2 py-1");
                            p.AddAttribute(19, nameof(MudAlert.ChildContent), (RenderFragment)(t => t.AddContent(0,
                                "Correction scaling not yet hardware-verified — verify on a coupon before production.")));
                            p.CloseComponent();
                            // Returning here keeps the placeholder text below out of the render
                            // when sliders are shown.
                            return;
                        }

                        // The placeholder tells apart two cases by HasMode: no mode chosen yet,
                        // versus a chosen mode that has no tunable setpoints.
                        p.OpenComponent<MudText>(20);
                        p.AddComponentParameter(21, nameof(MudText.Typo), Typo.body2);
                        p.AddAttribute(22, nameof(MudText.ChildContent), (RenderFragment)(t => t.AddContent(0,
                            !_vm.HasMode ? "Select an operating mode…" : "No tunable setpoints in this mode.")));
                        p.CloseComponent();
                    }));
                    i.CloseComponent();
                }));
                g.CloseComponent();
            }));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs on every parameter update, but the view-model is rebuilt only when the device object
    /// changes by reference.
    /// </summary>
    protected override void OnParametersSet()
    {
        // The as cast turns any other device type into null, so a non-TPS device is treated the
        // same as no device.
        var welder = Device as FroniusWeldingMachine_TPS4000;
        // If the device is the same object, or null both times, the existing view-model stays.
        // This is the path that keeps re-renders from rebuilding it.
        if (ReferenceEquals(welder, _welder)) return;
        // The old view-model is disposed before replacing it, so one built for a previous welder
        // does not outlive the swap.
        _vm?.Dispose();
        _welder = welder;
        if (welder is null) { _vm = null; return; }
        _vm = new FroniusTps4000ViewModel(welder);
    }

    /// <summary>
    /// Runs the setter delegate, then asks for a re-render so the slider value and its formatted
    /// label come from the updated view-model.
    /// </summary>
    private void Set(System.Action apply)
    {
        apply();
        StateHasChanged();
    }

    /// <summary>
    /// A pick made when no view-model exists is ignored.
    /// </summary>
    private void OnModeChanged(FroniusBetriebsart mode)
    {
        if (_vm is null) return;
        // Exceptions other than InvalidOperationException are not caught and propagate from the
        // event callback.
        try { _vm.SetMode(mode); }
        catch (InvalidOperationException) { StateHasChanged(); }  // WeldingOn lock engaged mid-change — bind snaps back; reflect it
    }

    /// <summary>
    /// When _vm is null, the conditional access yields null and lands in the default arm. That same
    /// default arm also covers any mode not listed here.
    /// </summary>
    private string ModeHelp => _vm?.CurrentMode switch
    {
        FroniusBetriebsart.StandardSynergic => "Synergic standard — one knob: power sets the working point; arc length and dynamics trim it.",
        FroniusBetriebsart.PulsedSynergic   => "Synergic pulsed — pulsed arc; the pulse correction below shapes droplet detachment.",
        FroniusBetriebsart.Job              => "Job — recalls a stored job; the corrections below fine-tune it.",
        FroniusBetriebsart.ParameterIntern  => "Internal parameter selection — parameters are set on the machine panel; no remote setpoints.",
        FroniusBetriebsart.Manual           => "Manual — operator-set parameters; corrections still apply.",
        FroniusBetriebsart.CcCv             => "CC / CV — constant current / voltage; no synergic corrections.",
        FroniusBetriebsart.TigWig           => "TIG (WIG) — tungsten inert gas; no wire / MIG setpoints.",
        FroniusBetriebsart.Cmt              => "CMT / special process.",
        _ => "Select an operating mode to configure its setpoints.",
    };

    /// <summary>
    /// Also falls back to the dynamic-correction text when _vm is null, because null never equals
    /// PulsedSynergic.
    /// </summary>
    private string DynamicsHint => _vm?.CurrentMode == FroniusBetriebsart.PulsedSynergic
        ? "Pulse correction — shifts pulse energy / droplet detachment."
        : "Dynamic correction — arc stiffness: − stiffer & more spatter-prone, + softer.";

    /// <summary>A single-float slider row with a <c>ⓘ</c> details popover ("What does this do / register · range · default").</summary>
    private RenderFragment Slider(string label, string unit, string fmt, float value, float min, float max, float step,
        System.Action<float> set, string? hint, string? detail) => builder =>
    {
        // The row and the slider are wrapped in one div with bottom margin, so consecutive sliders
        // are spaced apart.
        builder.OpenElement(0, "div"); builder.AddAttribute(1, "class", "mb-3");
        // The value text uses the given format string and the current culture, then adds the unit.
        // For example, 12.6 with F0 and % renders as "13 %", and 2.5 with F1 renders as "2.5 %".
        builder.AddContent(2, Row(label, $"{value.ToString(fmt)} {unit}", hint, detail));
        builder.AddMarkupContent(3, "\n        ");
        builder.OpenComponent<MudSlider<float>>(4);
        builder.AddComponentParameter(5, nameof(MudSlider<float>.Value), value);
        // The slider's change event goes through Set, so each drag step writes the view-model and
        // re-renders. The slider value itself is always the parameter passed in on this render.
        builder.AddComponentParameter(6, nameof(MudSlider<float>.ValueChanged),
            EventCallback.Factory.Create<float>(this, (float v) => Set(() => set(v))));
        builder.AddComponentParameter(7, nameof(MudSlider<float>.Min), min);
        builder.AddComponentParameter(8, nameof(MudSlider<float>.Max), max);
        builder.AddComponentParameter(9, nameof(MudSlider<float>.Step), step);
        builder.AddComponentParameter(10, nameof(MudSlider<float>.Color), Color.Primary);
        builder.CloseComponent();
        builder.CloseElement();
    };

    /// <summary>
    /// The double twin of Slider, used for BurnbackMs. Its sequence numbers start at 11, so they do
    /// not reuse the float version's 0 to 10.
    /// </summary>
    private RenderFragment SliderD(string label, string unit, string fmt, double value, double min, double max, double step,
        System.Action<double> set, string? hint, string? detail) => builder =>
    {
        builder.OpenElement(11, "div"); builder.AddAttribute(12, "class", "mb-3");
        builder.AddContent(13, Row(label, $"{value.ToString(fmt)} {unit}", hint, detail));
        builder.AddMarkupContent(14, "\n        ");
        builder.OpenComponent<MudSlider<double>>(15);
        builder.AddComponentParameter(16, nameof(MudSlider<double>.Value), value);
        // As in Slider, the new value passes through Set to the caller's setter before re-render.
        builder.AddComponentParameter(17, nameof(MudSlider<double>.ValueChanged),
            EventCallback.Factory.Create<double>(this, (double v) => Set(() => set(v))));
        builder.AddComponentParameter(18, nameof(MudSlider<double>.Min), min);
        builder.AddComponentParameter(19, nameof(MudSlider<double>.Max), max);
        builder.AddComponentParameter(20, nameof(MudSlider<double>.Step), step);
        builder.AddComponentParameter(21, nameof(MudSlider<double>.Color), Color.Primary);
        builder.CloseComponent();
        builder.CloseElement();
    };

    /// <summary>Two-level disclosure: plain-language hint one muted line under the label; the ⓘ popover holds register · range · default.</summary>
    private RenderFragment Row(string label, string valueText, string? hint, string? detail) => builder =>
    {
        // The label sits on the left and the value plus optional info menu sit on the right,
        // pushed apart by SpaceBetween.
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, nameof(MudStack.Row), true);
        builder.AddComponentParameter(2, nameof(MudStack.AlignItems), AlignItems.Center);
        builder.AddComponentParameter(3, nameof(MudStack.Justify), Justify.SpaceBetween);
        builder.AddComponentParameter(4, nameof(MudStack.Spacing), 1);
        builder.AddAttribute(5, nameof(MudStack.ChildContent), (RenderFragment)(b =>
        {
            b.OpenComponent<MudText>(2);
            b.AddComponentParameter(3, nameof(MudText.Typo), Typo.body2);
            b.AddAttribute(4, nameof(MudText.ChildContent), (RenderFragment)(t => t.AddContent(0, label)));
            b.CloseComponent();
            // The literal newline markup adds whitespace between the label and the right-hand
            // group, as in the slider wrapper.
            b.AddMarkupContent(5, "\n        ");
            b.OpenComponent<MudStack>(6);
            b.AddComponentParameter(7, nameof(MudStack.Row), true);
            b.AddComponentParameter(8, nameof(MudStack.AlignItems), AlignItems.Center);
            b.AddComponentParameter(9, nameof(MudStack.Spacing), 1);
            b.AddAttribute(10, nameof(MudStack.ChildContent), (RenderFragment)(c =>
            {
                c.OpenComponent<MudText>(6);
                c.AddComponentParameter(7, nameof(MudText.Typo), Typo.body2);
                c.AddComponentParameter(8, nameof(MudText.Style), "font-variant-numeric:tabular-nums;font-weight:600");
                c.AddAttribute(9, nameof(MudText.ChildContent), (RenderFragment)(t => t.AddContent(0, valueText)));
                c.CloseComponent();
                // The info menu is built only when there is something to show. Each call in this
                // component passes both a hint and a detail, so here it always appears.
                if (hint is not null || detail is not null)
                {
                c.OpenComponent<MudMenu>(10);
                c.AddComponentParameter(11, nameof(MudMenu.Icon), Icons.Material.Outlined.Info);
                c.AddComponentParameter(12, nameof(MudMenu.Size), Size.Small);
                c.AddComponentParameter(13, nameof(MudMenu.Color), Color.Default);
                c.AddComponentParameter(14, nameof(MudMenu.Dense), true);
                c.AddComponentParameter(15, nameof(MudMenu.AnchorOrigin), Origin.BottomRight);
                c.AddComponentParameter(16, nameof(MudMenu.TransformOrigin), Origin.TopRight);
                // The accessible name is derived from the label; for example, "Burnback" becomes
                // "Burnback details".
                c.AddComponentParameter(17, nameof(MudMenu.AriaLabel), label + " details");
                c.AddAttribute(18, nameof(MudMenu.ChildContent), (RenderFragment)(d =>
                {
                    // The popover body is capped at 300px wide so long hint and detail text wraps.
                    d.OpenElement(0, "div"); d.AddAttribute(1, "class", "pa-3"); d.AddAttribute(2, "style", "max-width:300px");
                    // The hint is shown as body text above the detail.
                    if (hint is not null) { d.OpenComponent<MudText>(3); d.AddComponentParameter(4, nameof(MudText.Typo), Typo.body2); d.AddComponentParameter(5, nameof(MudText.Class), "mb-1"); d.AddAttribute(6, nameof(MudText.ChildContent), (RenderFragment)(t => t.AddContent(0, hint))); d.CloseComponent(); }
                    // The detail, which here holds the register, range and default text, is shown
                    // as a muted caption below the hint.
                    if (detail is not null) { d.OpenComponent<MudText>(7); d.AddComponentParameter(8, nameof(MudText.Typo), Typo.caption); d.AddComponentParameter(9, nameof(MudText.Style), "opacity:0.75"); d.AddAttribute(10, nameof(MudText.ChildContent), (RenderFragment)(t => t.AddContent(0, detail))); d.CloseComponent(); }
                    d.CloseElement();
                }));
                c.CloseComponent();
                }
            }));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Disposes only the view-model; the welder itself was passed in through Device and is not
    /// disposed here.
    /// </summary>
    public void Dispose() => _vm?.Dispose();
}

/*
 * Renders the control panel for one welder device. When the Device parameter is a
 * FroniusWeldingMachine_TPS5000, OnParametersSet builds a view model and a JobPanelController for
 * it, and rebuilds them only when the device reference changes, disposing the old pair first. The
 * render tree passes the view model as Source to an Observable component, whose child content
 * draws a live cluster, a licence hint and a two-column grid: controls on the left and the panel
 * for the confirmed mode on the right. Changed events from the job catalog and the controller are
 * routed through InvokeAsync to re-render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvraNix.Observable.Blazor;
using EvraNix.WeldingMachine.Fronius;
using EvraNix.WeldingMachine.Fronius.Ui;
using EvraNix.WeldingMachine.Fronius.CanOpen;
using MudBlazor;
using RocketWelder.SDK.Abstractions;
using RocketWelder.SDK.Devices.Welding;

namespace EvraNix.WeldingMachine.Fronius.Ui.Components;

/// <summary>Fronius TPS/i welder panel. Owns the <see cref="FroniusWelderViewModel"/> (wired to the device) plus the
/// <see cref="JobPanelController"/>, and renders the shared welder sections together with the panel for the confirmed mode.
/// State-changed updates re-render the view.</summary>
public class FroniusWelderView : ComponentBase, IDisposable
{
    /// <summary>
    /// Emitted as raw markup on every render; its selector keys off the fronius-welder-panel class
    /// set on the wrapper div in RenderPanel, so the two must stay in step.
    /// </summary>
    private const string PanelStyle =
        "<style>\n    /* Responsive to the PANEL's OWN width, not the viewport. Docked as the landscape preview's narrow\n       right-hand strip the panel is small while the viewport stays wide (1280px), so MudGrid's\n       viewport-based `md` breakpoint still lays Controls|Setpoints side-by-side and both columns get\n       too narrow (Mode label truncates, START/STOP merge, the setpoint rows clip). A CSS container\n       query keys off the panel's container width instead and collapses to a single column below 520px —\n       the inline two-up Controls|Setpoints layout only genuinely fits at ~520px and above. The wide\n       /welders/{id} page (≈1248px) stays two-column. (Each setpoint ROW additionally guards its OWN width\n       via a per-setpoint container query in TouchSetpoint — see there.) */\n    .fronius-welder-panel { container-type: inline-size; container-name: welderpanel; }\n    @container welderpanel (max-width: 520px) {\n        .fronius-welder-panel .mud-grid-item { flex-basis: 100% !important; max-width: 100% !important; }\n    }\n</style>\n\n";

    /// <summary>
    /// Raw SVG path markup, handed as-is to MudIcon as its Icon string in the Controls header.
    /// </summary>
    private const string TuneIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17v2h6v-2H3zM3 5v2h10V5H3zm10 16v-2h8v-2h-8v-2h-2v6h2zM7 9v2H3v2h4v2h2V9H7zm14 4v-2H11v2h10zm-6-4h2V7h4V5h-4V3h-2v6z\"/>";

    /// <summary>
    /// Null until a TPS5000 device is seen, and nulled again in DisposeWelderState; RenderPanel
    /// treats null as the error case.
    /// </summary>
    private FroniusWelderViewModel? _vm;
    /// <summary>
    /// The device that _vm and _jobs were built for, kept so OnParametersSet can compare by
    /// reference.
    /// </summary>
    private FroniusWeldingMachine_TPS5000? _welder;
    private JobPanelController? _jobs;
    /// <summary>
    /// Resolved once in OnInitialized; may stay null, in which case no event is subscribed and the
    /// controller receives null.
    /// </summary>
    private IWeldingJobCatalog? _catalog;

    /// <summary>
    /// Any IDevice is accepted, but only a FroniusWeldingMachine_TPS5000 gets a working panel;
    /// other types render the error alert.
    /// </summary>
    [Parameter, EditorRequired] public IDevice Device { get; set; } = null!;
    [Inject] private IServiceProvider Services { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are fixed constants per call site, which Blazor's diffing relies on to
    /// match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, PanelStyle);
        builder.OpenComponent<Observable<FroniusWelderViewModel>>(1);
        builder.AddComponentParameter(2, "Source", _vm);
        // The fragment ignores its argument and renders from the fields, which hold the same
        // instance passed as Source.
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment<FroniusWelderViewModel>)(_ => RenderPanel));
        builder.CloseComponent();
    }

    private void RenderPanel(RenderTreeBuilder builder)
    {
        // Both fields are null when Device is not a TPS5000, because OnParametersSet returns after
        // tearing down without building new state.
        if (_vm is null || _jobs is null)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Severity", Severity.Error);
            builder.AddComponentParameter(2, "Dense", true);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(0, "FroniusWelderView requires an IWeldingMachine of type FroniusWeldingMachine_TPS5000.")));
            builder.CloseComponent();
            return;
        }

        // The fronius-welder-panel class makes this div the container that PanelStyle's container
        // query measures.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "fronius-welder-panel fronius-controls");

        builder.OpenComponent<WelderLiveCluster>(6);
        builder.AddComponentParameter(7, "Welder", _vm.Welder);
        builder.CloseComponent();

        builder.OpenComponent<LicenceHint>(8);
        builder.AddComponentParameter(9, "Vm", _vm);
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(10);
        builder.AddComponentParameter(11, "Spacing", 3);
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)RenderColumns);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// xs 12 stacks the columns and md 4/8 splits them at the viewport breakpoint; PanelStyle then
    /// forces both back to full width while the panel itself is 520px wide or less.
    /// </summary>
    private void RenderColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "md", 4);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudPaper>(0);
            item.AddComponentParameter(1, "Outlined", true);
            item.AddComponentParameter(2, "Class", "pa-4");
            item.AddComponentParameter(3, "ChildContent", (RenderFragment)RenderControls);
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(4);
        builder.AddComponentParameter(5, "xs", 12);
        builder.AddComponentParameter(6, "md", 8);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudPaper>(0);
            item.AddComponentParameter(1, "Outlined", true);
            item.AddComponentParameter(2, "Class", "pa-4");
            item.AddComponentParameter(3, "ChildContent", (RenderFragment)RenderModeBody);
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderControls(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(3, "Spacing", 1);
        builder.AddComponentParameter(4, "Class", "mb-3");
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudIcon>(0);
            header.AddComponentParameter(1, "Icon", TuneIcon);
            header.AddComponentParameter(2, "Size", Size.Small);
            header.CloseComponent();

            header.OpenComponent<MudText>(3);
            header.AddComponentParameter(4, "Typo", Typo.subtitle1);
            header.AddComponentParameter(5, "ChildContent", (RenderFragment)(text =>
                text.AddMarkupContent(0, "<strong>Controls</strong>")));
            header.CloseComponent();
        }));
        builder.CloseComponent();

        // Mode and gas sections are switched off here; the right column renders ModeBar above the
        // mode body instead.
        builder.OpenComponent<CommonWelderSection>(6);
        // The null-forgiving operator holds because this fragment is only reached through
        // RenderPanel after its null guard.
        builder.AddComponentParameter(7, "Welder", _vm!.Welder);
        builder.AddComponentParameter(8, "ShowMode", false);
        builder.AddComponentParameter(9, "ShowGas", false);
        builder.CloseComponent();

        builder.OpenComponent<ServiceSection>(10);
        builder.AddComponentParameter(11, "Vm", _vm);
        builder.CloseComponent();
    }

    /// <summary>
    /// Same precondition as RenderControls: only called after RenderPanel has confirmed _vm and
    /// _jobs are set.
    /// </summary>
    private void RenderModeBody(RenderTreeBuilder builder)
    {
        var vm = _vm!;

        builder.OpenComponent<ModeBar>(0);
        builder.AddComponentParameter(1, "Vm", vm);
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mt-3");
        builder.AddAttribute(4, "data-testid", "mode-body");
        // Exposes the confirmed mode on the element, so tests and styles can read which branch of
        // the switch below was taken.
        builder.AddAttribute(5, "data-mode", vm.ConfirmedMode);

        // Job, Synergic and Standard each get their own panel; only Job also needs the controller.
        switch (vm.ConfirmedMode)
        {
            case WeldingMode.Job:
                builder.OpenComponent<JobPanel>(6);
                builder.AddComponentParameter(7, "Vm", vm);
                builder.AddComponentParameter(8, "Controller", _jobs);
                builder.CloseComponent();
                break;
            case WeldingMode.Synergic:
                builder.OpenComponent<SynergicPanel>(9);
                builder.AddComponentParameter(10, "Vm", vm);
                builder.CloseComponent();
                break;
            case WeldingMode.Standard:
                builder.OpenComponent<StandardPanel>(11);
                builder.AddComponentParameter(12, "Vm", vm);
                builder.CloseComponent();
                break;
            // The guard splits None in two: offline shows the waiting text, while None with the
            // welder online drops to the default alert, as does any mode not listed.
            case WeldingMode.None when !vm.IsOnline:
                builder.OpenComponent<MudText>(13);
                builder.AddComponentParameter(14, "Typo", Typo.body2);
                builder.AddComponentParameter(15, "Color", Color.Default);
                builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(text =>
                    text.AddMarkupContent(0, "Waiting for welder connection…")));
                builder.CloseComponent();
                break;
            default:
                builder.OpenComponent<MudAlert>(17);
                builder.AddComponentParameter(18, "Severity", Severity.Info);
                builder.AddComponentParameter(19, "Dense", true);
                builder.AddComponentParameter(20, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(0, "Welder is in a mode this panel does not drive")));
                builder.CloseComponent();
                break;
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Runs before the first OnParametersSet, so the catalog is already resolved when the first
    /// JobPanelController is built.
    /// </summary>
    protected override void OnInitialized()
    {
        _catalog = WeldingJobCatalogLookup.Resolve(Services);
        if (_catalog is not null)
            _catalog.Changed += OnCatalogChanged;
    }

    protected override void OnParametersSet()
    {
        // Device-driven: build the view model for the concrete welder the Device exposes, tearing the
        // previous one down. One welder per view.
        var welder = Device as FroniusWeldingMachine_TPS5000;
        // Equal references, including both null, mean nothing changed, so repeated parameter sets
        // keep the existing view model and controller.
        if (ReferenceEquals(welder, _welder)) return;
        // Teardown comes first so the old controller's handler is removed and the old view model
        // disposed before the fields are overwritten.
        DisposeWelderState();
        _welder = welder;
        // A non-TPS5000 device leaves _vm and _jobs null, which makes RenderPanel show the error
        // alert.
        if (welder is null) return;
        _vm = new FroniusWelderViewModel(welder);
        // JobPanelController is instantiated per-welder. Subscribe to its Changed event so every change
        // re-renders the welder view.
        var jobs = _jobs = new JobPanelController(welder, _catalog);
        // The lambda captures the local jobs rather than the field, so it keeps reading this
        // controller's IsScanning even after _jobs is later reassigned or nulled.
        _vm.TrackPanelScan(() => jobs.IsScanning);
        // This subscription is undone in DisposeWelderState before the controller is disposed.
        _jobs.Changed += OnControllerChanged;
    }

    /// <summary>
    /// Catalog changes for other devices are ignored; InvokeAsync moves the re-render onto the
    /// renderer's synchronization context, since the event may be raised from another thread.
    /// </summary>
    private void OnCatalogChanged(DeviceId id)
    {
        if (_welder is not null && id == _welder.Id) InvokeAsync(StateHasChanged);
    }

    private void OnControllerChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribes before disposing so a late Changed cannot trigger a re-render through a dead
    /// controller; nulling the fields lets RenderPanel fall back to its guard and makes a second
    /// call do nothing.
    /// </summary>
    private void DisposeWelderState()
    {
        if (_jobs is not null) { _jobs.Changed -= OnControllerChanged; _jobs.Dispose(); _jobs = null; }
        _vm?.Dispose();
        _vm = null;
    }

    /// <summary>
    /// Detaches from the catalog, which outlives this component, then releases the per-welder
    /// state.
    /// </summary>
    public void Dispose()
    {
        if (_catalog is not null)
            _catalog.Changed -= OnCatalogChanged;
        DisposeWelderState();
    }
}

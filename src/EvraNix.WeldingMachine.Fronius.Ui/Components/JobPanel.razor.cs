/*
 * Code-behind for a job selection panel: it fills an editable job number from the view model once
 * the welder reports one, passes a chosen job to the controller, and shows any message returned as
 * a snackbar. It also builds readouts that show a label and a value with its unit.
 */
using Microsoft.AspNetCore.Components;
using EvraNix.WeldingMachine.Fronius;
using EvraNix.WeldingMachine.Fronius.CanOpen;
using MudBlazor;

namespace EvraNix.WeldingMachine.Fronius.Ui.Components;

public partial class JobPanel
{
    public const string BoundaryHint =
        "Corrections act only within the job's correction boundaries set on the RCU";

    /// <summary>
    /// Job number being edited; seeded from the view model at most once, guarded by _entrySeeded.
    /// </summary>
    private int _entry;
    private bool _entrySeeded;

    [Parameter, EditorRequired] public FroniusWelderViewModel Vm { get; set; } = default!;
    [Parameter, EditorRequired] public JobPanelController Controller { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    protected override void OnParametersSet()
    {
        // Seeding waits until the welder has reported a job number, then happens only once, so
        // later parameter updates never overwrite the user's edits.
        if (!_entrySeeded && Vm.Welder.JobNumberSignal.HasValue)
        {
            _entry = Vm.JobNumber;
            _entrySeeded = true;
        }
    }

    private async Task SelectAsync(int job)
    {
        var outcome = await Controller.SelectJobAsync(job);
        // With no message nothing is shown; a message on a successful outcome is a warning,
        // otherwise an error.
        if (outcome.Message is { } message)
            Snackbar.Add(message, outcome.Ok ? Severity.Warning : Severity.Error);
    }

    /// <summary>
    /// The sequence numbers are fixed literals so the renderer can match each readout's elements by
    /// position when diffing.
    /// </summary>
    private static RenderFragment Readout(string label, string value, string unit) => __b =>
    {
        __b.OpenElement(130, "div");
        __b.OpenComponent<MudText>(131);
        __b.AddComponentParameter(132, "Typo", Typo.caption);
        __b.AddComponentParameter(133, "Style", "opacity:0.7");
        __b.AddAttribute(134, "ChildContent", (RenderFragment)(__b2 => __b2.AddContent(135, label)));
        __b.CloseComponent();
        __b.AddMarkupContent(136, "\n            ");
        __b.OpenComponent<MudText>(137);
        __b.AddComponentParameter(138, "Typo", Typo.h6);
        __b.AddComponentParameter(139, "Style", "font-variant-numeric:tabular-nums");
        __b.AddAttribute(140, "ChildContent", (RenderFragment)(__b2 =>
        {
            __b2.AddContent(141, value);
            __b2.AddContent(142, " ");
            __b2.OpenElement(143, "span");
            __b2.AddAttribute(144, "style", "font-size:0.7em;opacity:0.7");
            __b2.AddContent(145, unit);
            __b2.CloseElement();
        }));
        __b.CloseComponent();
        __b.CloseElement();
    };
}

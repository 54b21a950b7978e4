/*
 * Declares the view model that callers must pass to the licence hint component.
 */
using Microsoft.AspNetCore.Components;
using EvraNix.WeldingMachine.Fronius;

namespace EvraNix.WeldingMachine.Fronius.Ui.Components;

public partial class LicenceHint
{
    [Parameter, EditorRequired] public FroniusWelderViewModel Vm { get; set; } = default!;
}

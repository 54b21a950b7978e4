/*
 * Code-behind for StandardPanel that only takes a required FroniusWelderViewModel parameter from
 * its parent.
 */
using Microsoft.AspNetCore.Components;

namespace EvraNix.WeldingMachine.Fronius.Ui.Components;

public partial class StandardPanel
{
    [Parameter, EditorRequired] public FroniusWelderViewModel Vm { get; set; } = null!;
}

using Microsoft.AspNetCore.Components;

namespace EvraNix.WeldingMachine.Fronius.Ui.Components
{
    /// <summary>
    /// MIG/MAG synergic panel — synergy-mode operating parameters and the
    /// <see cref="ManualCommon"/> controls.
    /// </summary>
    public partial class SynergicPanel : ComponentBase
    {
        /// <summary>
        /// Parents must pass this; null! only silences nullable warnings before binding.
        /// </summary>
        [Parameter, EditorRequired] public FroniusWelderViewModel Vm { get; set; } = null!;
    }
}

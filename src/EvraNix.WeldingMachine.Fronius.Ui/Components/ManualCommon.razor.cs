/*
 * Renders the shared manual-mode controls for one welder: an "Arc shaping" heading over a touch
 * setpoint for the Dynamics value, then an "Operating mode" heading over a dropdown of gun modes.
 * The component keeps no state of its own. Every value it shows is read from the view model on
 * each render, and every edit is written straight back into that same view model. Bounds and steps
 * for the setpoint come from the view model's shared constants, so any other control using the
 * same constants gets the same limits.
 */
namespace EvraNix.WeldingMachine.Fronius.Ui.Components;

public partial class ManualCommon : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Supplied by the parent on every render. EditorRequired only raises a design-time warning,
    /// and null! only silences the nullable check, so rendering without a view model fails at the
    /// first Vm access.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    [Microsoft.AspNetCore.Components.EditorRequired]
    public FroniusWelderViewModel Vm { get; set; } = null!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudBlazor.MudText>(0);
        __builder.AddComponentParameter(1, "Typo", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.overline));
        __builder.AddComponentParameter(2, "Class", (object)"d-block mt-4 mb-1");
        __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)delegate(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            __builder2.AddContent(4, "Arc shaping");
        });
        __builder.CloseComponent();
        __builder.AddMarkupContent(5, "\n");
        // The setpoint takes its Min, Max, button step and live-delta limit from
        // FroniusWelderViewModel constants rather than literals, so changing the correction range
        // there also changes it here.
        __builder.OpenComponent<TouchSetpoint>(6);
        __builder.AddComponentParameter(7, "Label", (object)"Dynamics");
        __builder.AddComponentParameter(8, "Unit", (object)"%");
        __builder.AddComponentParameter(9, "Register", (object)"0xF00D");
        __builder.AddComponentParameter(10, "Format", (object)"0");
        // Dynamics is widened from float to double here because the setpoint works in doubles. The
        // ValueChanged handler below narrows the value back to float.
        __builder.AddComponentParameter(11, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<double>((double)Vm.Dynamics));
        __builder.AddComponentParameter(12, "Min", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<double>(FroniusWelderViewModel.CorrectionMin));
        __builder.AddComponentParameter(13, "Max", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<double>(FroniusWelderViewModel.CorrectionMax));
        __builder.AddComponentParameter(14, "ButtonStep", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<double>(FroniusWelderViewModel.CorrectionStep));
        // The slider moves in fixed steps of 5, while the plus and minus buttons use
        // CorrectionStep, so the two inputs can land on different sets of values.
        __builder.AddComponentParameter(15, "SliderStep", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<double>(5d));
        __builder.AddComponentParameter(16, "IsSyncing", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Vm.DynamicsSyncing));
        __builder.AddComponentParameter(17, "ProcessActive", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Vm.ProcessActive));
        __builder.AddComponentParameter(18, "MaxLiveDelta", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<double>(FroniusWelderViewModel.CorrectionMaxLiveDelta));
        // The callback is created with this component as receiver, so Blazor re-renders it after
        // each change. The new Dynamics, DynamicsSyncing and ProcessActive values are then read
        // back into the setpoint on that render.
        __builder.AddComponentParameter(19, "ValueChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<double>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<double>((object)this, (Action<double>)delegate(double v)
        {
            // Narrowing to float can round the value: 5.0 or 12.5 come back exactly, but 0.1 is
            // stored as the nearest float.
            Vm.Dynamics = (float)v;
        })));
        __builder.CloseComponent();
        __builder.AddMarkupContent(20, "\n\n");
        __builder.OpenComponent<MudBlazor.MudText>(21);
        __builder.AddComponentParameter(22, "Typo", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.overline));
        __builder.AddComponentParameter(23, "Class", (object)"d-block mt-4 mb-1");
        __builder.AddAttribute(24, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)delegate(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            __builder2.AddContent(25, "Operating mode");
        });
        __builder.CloseComponent();
        __builder.AddMarkupContent(26, "\n");
        __builder.OpenComponent<MudBlazor.MudStack>(27);
        __builder.AddComponentParameter(28, "Row", (object)true);
        __builder.AddComponentParameter(29, "AlignItems", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.AlignItems?>(MudBlazor.AlignItems.Center));
        __builder.AddComponentParameter(30, "Spacing", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(2));
        __builder.AddAttribute(31, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)delegate(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            __builder2.OpenComponent<MudBlazor.MudSelect<int>>(32);
            // Value and ValueChanged are wired by hand instead of two-way binding. The selection
            // shown is always whatever Vm.GunMode holds after the setter runs.
            __builder2.AddComponentParameter(33, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(Vm.GunMode));
            __builder2.AddComponentParameter(34, "ValueChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<int>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>((object)this, (Action<int>)delegate(int v)
            {
                Vm.GunMode = v;
            })));
            __builder2.AddComponentParameter(35, "Label", (object)"Operating mode");
            __builder2.AddComponentParameter(36, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
            __builder2.AddComponentParameter(37, "Margin", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Margin>(MudBlazor.Margin.Normal));
            __builder2.AddComponentParameter(38, "Style", (object)"max-width:260px");
            __builder2.AddAttribute(39, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)delegate(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3)
            {
                // Each entry in GunModes yields one item whose integer code is the selected value
                // and whose name is the visible text. Every item reuses the same sequence numbers,
                // so on re-render Blazor matches items by position, not by code.
                foreach (var (name, code) in FroniusWelderViewModel.GunModes)
                {
                    __builder3.OpenComponent<MudBlazor.MudSelectItem<int>>(40);
                    __builder3.AddComponentParameter(41, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(code));
                    __builder3.AddAttribute(42, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)delegate(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4)
                    {
                        __builder4.AddContent(43, name);
                    });
                    __builder3.CloseComponent();
                }
            });
            __builder2.CloseComponent();
            // The spinner appears beside the dropdown in the same row only while GunModeSyncing is
            // true, and is removed entirely otherwise.
            if (Vm.GunModeSyncing)
            {
                __builder2.OpenComponent<MudBlazor.MudProgressCircular>(44);
                __builder2.AddComponentParameter(45, "Size", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Small));
                __builder2.AddComponentParameter(46, "Indeterminate", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder2.AddComponentParameter(47, "Color", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Warning));
                __builder2.CloseComponent();
            }
        });
        __builder.CloseComponent();
    }
}

/*
 * Draws a row of large mode buttons, one for each state returned by the view model, plus an
 * optional warning caption underneath. Each state decides its button's look (filled when lit,
 * warning colour while syncing), whether it is disabled, and its label. A click only hands the
 * button's mode to Vm.RequestMode. The view model then decides what lit, syncing and disabled look
 * like on the next render. Test ids and data attributes expose each button's mode and flags for
 * automated checks.
 */
namespace EvraNix.WeldingMachine.Fronius.Ui.Components;

public partial class ModeBar : Microsoft.AspNetCore.Components.ComponentBase
{
    [Microsoft.AspNetCore.Components.Parameter]
    [Microsoft.AspNetCore.Components.EditorRequired]
    public FroniusWelderViewModel Vm { get; set; } = null!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The buttons grow to fill the row and wrap at widths below 120px, with a 72px minimum
        // height. The !important flags let these sizes win over the library's own button styles.
        __builder.AddMarkupContent(0, "<style>\n    .mode-bar { display: flex; gap: 8px; flex-wrap: wrap; }\n    .mode-bar .mode-bar__button { flex: 1 1 120px; min-height: 72px !important; font-size: 1.1rem !important; }\n</style>\n\n");
        __builder.OpenElement(1, "div");
        __builder.AddAttribute(2, "class", "mode-bar mb-1");
        __builder.AddAttribute(3, "data-testid", "mode-bar");
        // ModeButtonStates() is called again on every render, so the buttons always mirror the
        // current view model. Their order is the order the states are returned in.
        foreach (var state in Vm.ModeButtonStates())
        {
            __builder.OpenComponent<MudBlazor.MudButton>(4);
            __builder.AddComponentParameter(5, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(state.Lit ? MudBlazor.Variant.Filled : MudBlazor.Variant.Outlined));
            // Lit takes precedence over syncing. For example, Lit false with Syncing true gives an
            // outlined warning button, and Lit true with Syncing true gives a filled primary
            // button.
            __builder.AddComponentParameter(6, "Color", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(state.Lit ? MudBlazor.Color.Primary : (state.Syncing ? MudBlazor.Color.Warning : MudBlazor.Color.Default)));
            __builder.AddComponentParameter(7, "Size", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Large));
            __builder.AddComponentParameter(8, "Disabled", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(state.Disabled));
            __builder.AddComponentParameter(9, "Class", (object)"mode-bar__button");
            __builder.AddComponentParameter(10, "OnClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, (Action)delegate
            {
                // The foreach variable is a fresh copy on each pass, so each button's handler
                // requests its own state's mode, not the last one in the loop.
                Vm.RequestMode(state.Mode);
            })));
            // These names are not MudButton parameters. They are passed as extra attributes, so
            // tests can find a button by mode and read its lit and syncing flags as "true" or
            // "false" text.
            __builder.AddComponentParameter(11, "data-testid", (object)$"mode-button-{state.Mode}");
            __builder.AddComponentParameter(12, "data-mode", (object)state.Mode);
            __builder.AddComponentParameter(13, "data-lit", (object)(state.Lit ? "true" : "false"));
            __builder.AddComponentParameter(14, "data-syncing", (object)(state.Syncing ? "true" : "false"));
            __builder.AddAttribute(15, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)delegate(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
            {
                // A small spinner goes before the label only while the mode is syncing. The mr-2
                // class keeps it apart from the text.
                if (state.Syncing)
                {
                    __builder2.OpenComponent<MudBlazor.MudProgressCircular>(16);
                    __builder2.AddComponentParameter(17, "Size", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Small));
                    __builder2.AddComponentParameter(18, "Indeterminate", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder2.AddComponentParameter(19, "Color", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Warning));
                    __builder2.AddComponentParameter(20, "Class", (object)"mr-2");
                    __builder2.CloseComponent();
                }
                __builder2.AddContent(21, state.Label);
            });
            __builder.CloseComponent();
        }
        __builder.CloseElement();
        // The property pattern reads ModeLockCaption once and matches any non-null value. An empty
        // string would still render an empty caption line.
        if (Vm.ModeLockCaption is { } caption)
        {
            __builder.OpenComponent<MudBlazor.MudText>(22);
            __builder.AddComponentParameter(23, "Typo", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.caption));
            __builder.AddComponentParameter(24, "Color", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Warning));
            __builder.AddComponentParameter(25, "Class", (object)"d-block mb-2");
            __builder.AddComponentParameter(26, "data-testid", (object)"mode-lock-caption");
            __builder.AddAttribute(27, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)delegate(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
            {
                __builder2.AddContent(28, caption);
            });
            __builder.CloseComponent();
        }
    }
}

/*
 * Shows a single-line text field in a MudBlazor dialog and closes it with one of three outcomes.
 * Cancel closes the dialog as cancelled. Clear closes it as Ok with a null name. Save closes it as
 * Ok with the typed text run through CatalogName.Normalize. The field starts from Initial and
 * edits stay in a private buffer until the dialog closes. When AllowClear is false, the Clear
 * button is hidden and Save stays disabled whenever the normalized text is null, so the caller
 * cannot receive a null name.
 */
namespace EvraNix.WeldingMachine.Fronius.Ui.Components;

public partial class NameDialog : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Cascaded by MudBlazor when the component is opened through the dialog service. Outside a
    /// dialog it stays null and Clear, Save and Cancel would fail.
    /// </summary>
    [Microsoft.AspNetCore.Components.CascadingParameter]
    private MudBlazor.IMudDialogInstance MudDialog { get; set; } = null!;

    [Microsoft.AspNetCore.Components.Parameter] public string? Initial { get; set; }
    [Microsoft.AspNetCore.Components.Parameter] public string Label { get; set; } = "Name";

    /// <summary>
    /// When true (the default) the dialog offers a "Clear" button that closes
    /// with null.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter] public bool AllowClear { get; set; } = true;

    /// <summary>
    /// Working copy of the text, updated on every keystroke. Initial itself is never written back.
    /// </summary>
    private string? _text;

    /// <summary>
    /// OnInitialized runs once per component instance, so a later change to Initial does not reset
    /// text the user has already typed.
    /// </summary>
    protected override void OnInitialized() => _text = Initial;

    /// <summary>
    /// Clear closes as Ok, not Cancel. Callers can therefore tell "remove the name" (a result
    /// holding null) apart from "change nothing" (a cancelled dialog).
    /// </summary>
    private void Clear() => MudDialog.Close(MudBlazor.DialogResult.Ok(new NameDialogResult(null)));
    /// <summary>
    /// Only the normalized text leaves the dialog. If Normalize returns null, Save produces the
    /// same null result as Clear.
    /// </summary>
    private void Save() => MudDialog.Close(MudBlazor.DialogResult.Ok(
        new NameDialogResult(CatalogName.Normalize(_text))));
    /// <summary>
    /// Cancel returns no NameDialogResult at all, so callers should check for cancellation before
    /// reading the data.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudBlazor.MudDialog>(0);
        __builder.AddComponentParameter(1, "Class", (object)"fronius-controls");
        __builder.AddAttribute(2, "DialogContent", (Microsoft.AspNetCore.Components.RenderFragment)delegate(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            // An empty marker element whose only job is to let tests find the open dialog.
            __builder2.AddMarkupContent(3, "<div data-testid=\"name-dialog\"></div>\n        ");
            __builder2.OpenComponent<MudBlazor.MudTextField<string>>(4);
            __builder2.AddComponentParameter(5, "Label", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Label));
            __builder2.AddComponentParameter(6, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
            __builder2.AddComponentParameter(7, "Margin", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Margin>(MudBlazor.Margin.Normal));
            // MaxLength limits input to 20 characters, and Counter shows the count against that
            // same limit. The two values need to change together.
            __builder2.AddComponentParameter(8, "MaxLength", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(20));
            __builder2.AddComponentParameter(9, "Counter", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(20));
            // Immediate pushes each keystroke into _text, so the Save button's disabled state
            // updates while typing rather than only on blur.
            __builder2.AddComponentParameter(10, "Immediate", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder2.AddComponentParameter(11, "AutoFocus", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder2.AddComponentParameter(12, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_text));
            __builder2.AddComponentParameter(13, "ValueChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>((object)this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>((object)this, (Action<string>)delegate(string __value)
            {
                _text = __value;
            }, _text))));
            __builder2.CloseComponent();
        });
        __builder.AddAttribute(14, "DialogActions", (Microsoft.AspNetCore.Components.RenderFragment)delegate(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            // Clear is offered only when AllowClear is true. Together with the Save rule below,
            // this means a null name can reach the caller only when clearing is allowed.
            if (AllowClear)
            {
                __builder2.OpenComponent<MudBlazor.MudButton>(15);
                __builder2.AddComponentParameter(16, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
                __builder2.AddComponentParameter(17, "Size", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Large));
                __builder2.AddComponentParameter(18, "OnClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new Action(Clear))));
                __builder2.AddAttribute(19, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)delegate(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3)
                {
                    __builder3.AddContent(20, "Clear");
                });
                __builder2.CloseComponent();
            }
            // The spacer pushes Cancel and Save to the far side of the action bar and leaves
            // Clear, when shown, alone on the near side.
            __builder2.OpenComponent<MudBlazor.MudSpacer>(21);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(22, "\n        ");
            __builder2.OpenComponent<MudBlazor.MudButton>(23);
            __builder2.AddComponentParameter(24, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
            __builder2.AddComponentParameter(25, "Size", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Large));
            __builder2.AddComponentParameter(26, "OnClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new Action(Cancel))));
            __builder2.AddAttribute(27, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)delegate(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3)
            {
                __builder3.AddContent(28, "Cancel");
            });
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(29, "\n        ");
            __builder2.OpenComponent<MudBlazor.MudButton>(30);
            __builder2.AddComponentParameter(31, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Filled));
            __builder2.AddComponentParameter(32, "Color", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Primary));
            __builder2.AddComponentParameter(33, "Size", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Large));
            __builder2.AddComponentParameter(34, "OnClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new Action(Save))));
            // Normalize is called again on every render. With AllowClear true, Save is never
            // disabled. With AllowClear false, Save is disabled exactly when Normalize(_text)
            // returns null, and it becomes enabled as soon as the typed text normalizes to a
            // non-null name.
            __builder2.AddComponentParameter(35, "Disabled", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!AllowClear && CatalogName.Normalize(_text) == null));
            __builder2.AddAttribute(36, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)delegate(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3)
            {
                __builder3.AddContent(37, "Save");
            });
            __builder2.CloseComponent();
        });
        __builder.CloseComponent();
    }
}

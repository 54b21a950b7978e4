using MudBlazor;

namespace EvraNix.WeldingMachine.Fronius.Ui.Components;

public sealed record ManageChoice(ManageAction Action);

public sealed record NameDialogResult(string? Name);

public enum ManageKind { Group, Job }

public enum ManageAction { Rename, Hide, Unhide }

/// <summary>
/// The single dialog facade for the PARAMETERS panel's edit actions: one
/// DialogParameters shape everywhere.
/// </summary>
public static class PanelDialogs
{
    private static DialogOptions Options => new()
    {
        CloseOnEscapeKey = true,
        MaxWidth = MaxWidth.Large,
        FullWidth = true,
    };

    /// <returns>The operator's action; null = dismissed without an action.</returns>
    public static async Task<ManageChoice?> ManageAsync(IDialogService dialogs, string title,
        ManageKind kind, bool hidden = false)
    {
        var parameters = new DialogParameters<ManageSheet>
        {
            { x => x.Kind, kind },
            { x => x.Hidden, hidden },
        };
        var dialog = await dialogs.ShowAsync<ManageSheet>(title, parameters, Options);
        var result = await dialog.Result;
        return result is { Canceled: false } && result.Data is ManageChoice c ? c : null;
    }

    /// <param name="initial">Pre-filled name: the current one in rename; empty in copy/new.</param>
    /// <param name="allowClear">False for new/copy: a name cannot be cleared there.</param>
    public static async Task<NameDialogResult?> NameAsync(IDialogService dialogs, string title,
        string initial, bool allowClear = true)
    {
        var parameters = new DialogParameters<NameDialog>
        {
            { x => x.Initial, initial }, { x => x.AllowClear, allowClear },
            { x => x.Label, "Name (max 20)" },
        };
        var dialog = await dialogs.ShowAsync<NameDialog>(title, parameters, Options);
        var result = await dialog.Result;
        return result is { Canceled: false } && result.Data is NameDialogResult n ? n : null;
    }
}

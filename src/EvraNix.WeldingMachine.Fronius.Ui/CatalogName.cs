namespace EvraNix.WeldingMachine.Fronius.Ui;

/// <summary>
/// Normalizes a catalog display name typed by the operator.
/// </summary>
public static class CatalogName
{
    /// <summary>Longest name kept.</summary>
    public const int MaxLength = 20;

    /// <summary>Trimmed and capped, or null when the typed name had no content.</summary>
    public static string? Normalize(string? raw)
    {
        if (raw is null)
            return null;

        var name = raw.Trim();

        // Cutting can leave a trailing space, so it is trimmed again, possibly below MaxLength.
        if (name.Length > MaxLength)
            name = name[..MaxLength].TrimEnd();

        // Whitespace-only input trims to empty and yields null.
        return name.Length == 0 ? null : name;
    }
}

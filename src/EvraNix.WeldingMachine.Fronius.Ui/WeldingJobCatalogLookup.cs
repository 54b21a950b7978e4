namespace EvraNix.WeldingMachine.Fronius.Ui;

using RocketWelder.SDK.Devices.Welding;

/// <summary>
/// Optional DI resolution for the host's job catalog (hosts MAY register
/// one). Kept SDK-typed so every panel binds to the SAME instance their record
/// writes go through.
/// </summary>
public static class WeldingJobCatalogLookup
{
    /// <returns>The registered catalog, else null (callers document the degraded
    /// mode they then run in).</returns>
    public static IWeldingJobCatalog? Resolve(IServiceProvider? services) =>
        services?.GetService(typeof(IWeldingJobCatalog)) as IWeldingJobCatalog;
}

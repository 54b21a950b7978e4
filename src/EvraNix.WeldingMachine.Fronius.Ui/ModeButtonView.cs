namespace EvraNix.WeldingMachine.Fronius.Ui;

using RocketWelder.SDK.Devices.Welding;

/// <summary>One tile of the Job / Synergy / Standard mode buttons.</summary>
public sealed record ModeButtonView(string Label, WeldingMode Mode, bool Lit, bool Syncing, bool Disabled);

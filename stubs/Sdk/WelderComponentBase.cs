// Stand-in for the host SDK's RocketWelder.SDK.UI components (the maker's, served by no registry):
// the base of WelderLiveCluster and CommonWelderSection, re-rendering on the welder's signals.
using EvraNix.Signals;
using Microsoft.AspNetCore.Components;
using RocketWelder.SDK.Devices.Welding;

namespace RocketWelder.SDK.UI;

public abstract class WelderComponentBase : ComponentBase, IDisposable
{
    private readonly List<IDisposable> _subscriptions = [];
    private IWeldingMachine? _watched;

    [Parameter, EditorRequired] public IWeldingMachine Welder { get; set; } = null!;

    protected override void OnParametersSet()
    {
        if (ReferenceEquals(_watched, Welder)) return;
        Dispose();
        _watched = Welder;
        Watch(Welder.CurrentSignal);
        Watch(Welder.WeldingVoltageSignal);
        Watch(Welder.WireFeedSpeedSignal);
        Watch(Welder.ProcessActiveSignal);
        Watch(Welder.WeldingStartSignal);
        Watch(Welder.GasSignal);
    }

    private void Watch<T>(ISignal<T>? signal)
    {
        if (signal is not null) _subscriptions.Add(signal.Subscribe(_ => InvokeAsync(StateHasChanged)));
    }

    protected static bool On(ISignal<bool>? signal) => signal is { HasValue: true, Value: true };

    protected static string Show<T>(ISignal<T> signal, Func<T, float> value, string format) =>
        signal.HasValue ? value(signal.Value).ToString(format) : "—";

    public void Dispose()
    {
        foreach (var subscription in _subscriptions) subscription.Dispose();
        _subscriptions.Clear();
    }
}

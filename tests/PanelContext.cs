using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using RocketWelder.SDK.Devices.Welding;

namespace EvraNix.WeldingMachine.Fronius.Tests;

/// <summary>
/// What the example host gives a panel: MudBlazor's services and popover provider and the in-memory catalog.
/// The panels re-render from the welders' threads, so an element is found anew for each action, and the
/// markup is waited for.
/// </summary>
public abstract class PanelContext : BunitContext, IAsyncLifetime
{
    /// <summary>
    /// Shared bound for the polls, the markup waits and the retries in Act.
    /// </summary>
    protected static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
    private readonly List<IDisposable> _owned = [];

    protected PanelContext()
    {
        // MudBlazor components call into JS; loose mode answers unplanned calls with defaults
        // instead of failing the render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddMudServices();
        // The factory below reads this property when the catalog is first resolved, so a test may
        // swap in another catalog before its first render.
        PanelCatalog = Catalog;
        Services.AddSingleton(_ => PanelCatalog);
        // MudSelect lists render into this provider, not into the panel, so Pick searches here.
        Popovers = Render<MudPopoverProvider>();
    }

    protected InMemoryWeldingJobCatalog Catalog { get; } = new();

    /// <summary>The catalog the host registers; set before the panel renders.</summary>
    protected IWeldingJobCatalog PanelCatalog { get; set; }

    protected IRenderedComponent<MudPopoverProvider> Popovers { get; }

    protected IEnumerable<string> Snackbars => Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message!);

    protected T Own<T>(T disposable) where T : IDisposable
    {
        // Newest first, so a driver owned after its welder is disposed before it.
        _owned.Insert(0, disposable);
        return disposable;
    }

    /// <summary>Waits for the markup to show what <paramref name="assertion"/> checks.</summary>
    protected static void Eventually<TComponent>(IRenderedComponent<TComponent> cut, Action assertion)
        where TComponent : IComponent => cut.WaitForAssertion(assertion, Timeout);

    /// <summary>Polls what the markup does not show: the welder, the driver, the catalog.</summary>
    protected static void Until(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, Timeout), "timed out");

    protected void Click(Func<IElement> find) => Act(find, e => e.ClickAsync(new()));
    protected void Change(Func<IElement> find, object value) => Act(find, e => e.ChangeAsync(new ChangeEventArgs { Value = value }));
    protected void Input(Func<IElement> find, object value) => Act(find, e => e.InputAsync(new ChangeEventArgs { Value = value }));
    protected void PointerDown(Func<IElement> find) => Act(find, e => e.PointerDownAsync(new()));
    protected void PointerUp(Func<IElement> find) => Act(find, e => e.PointerUpAsync(new()));

    /// <summary>Opens a MudSelect and picks the item with <paramref name="text"/>.</summary>
    protected void Pick(Func<IElement> select, string text)
    {
        // The select is opened by a mouse-down on its input control.
        Act(() => select().QuerySelector(".mud-input-control")!, e => e.MouseDownAsync(new()));
        Click(() => Popovers.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.Contains(text)));
    }

    /// <summary>Finds the element and raises the event in one step on the renderer, so that no render from a
    /// welder's thread comes between; waits for the element to appear. An action that opens a dialog goes on
    /// while the test does.</summary>
    private void Act(Func<IElement> find, Func<IElement, Task> act)
    {
        // One deadline covers all retries, not each attempt.
        var deadline = DateTime.UtcNow + Timeout;
        while (true)
        {
            try
            {
                Task handled = Task.CompletedTask;
                // The element not yet rendered (ElementNotFoundException) or no match for First
                // (InvalidOperationException) reaches the catch wrapped in an AggregateException
                // and is retried.
                Renderer.Dispatcher.InvokeAsync(() => { handled = act(find()); }).Wait(Timeout);
                // Waits only briefly for the handler, because a handler that opens a dialog
                // completes only when the dialog closes.
                handled.Wait(TimeSpan.FromMilliseconds(100));
                return;
            }
            catch (AggregateException e) when (DateTime.UtcNow < deadline
                                               && e.InnerException is InvalidOperationException or ElementNotFoundException)
            {
                Thread.Sleep(20);
            }
        }
    }

    public Task InitializeAsync() => Task.CompletedTask;

    async Task IAsyncLifetime.DisposeAsync()
    {
        // The components are disposed first so that nothing renders while the welders and drivers
        // stop.
        await DisposeAsync();
        foreach (var owned in _owned) owned.Dispose();
    }
}

// Stand-in for the maker's EvraNix.Observable.Blazor packages (served by no registry).
using System.ComponentModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvraNix.Observable.Blazor
{
    /// <summary>Renders its child content for <see cref="Source"/> (also when null) and again on
    /// every PropertyChanged of it.</summary>
    public sealed class Observable<T> : ComponentBase, IDisposable where T : class, INotifyPropertyChanged
    {
        private T? _source;

        [Parameter] public T? Source { get; set; }
        [Parameter] public RenderFragment<T>? ChildContent { get; set; }

        protected override void OnParametersSet()
        {
            if (ReferenceEquals(_source, Source)) return;
            Dispose();
            _source = Source;
            if (_source is not null) _source.PropertyChanged += OnChanged;
        }

        private void OnChanged(object? sender, PropertyChangedEventArgs e) => InvokeAsync(StateHasChanged);

        protected override void BuildRenderTree(RenderTreeBuilder builder) =>
            builder.AddContent(0, ChildContent?.Invoke(Source!));

        public void Dispose()
        {
            if (_source is not null) _source.PropertyChanged -= OnChanged;
        }
    }
}

namespace EvraNix.Observable.Blazor.UI
{
    /// <summary>Renders its child content once for each item.</summary>
    public sealed class ObservableForEach<T> : ComponentBase
    {
        [Parameter] public IEnumerable<T>? ItemsSource { get; set; }
        [Parameter] public RenderFragment<T>? ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            foreach (var item in ItemsSource ?? [])
                builder.AddContent(0, ChildContent?.Invoke(item));
        }
    }
}

// The welding-cell host's part, no more: registers the panels' services and the three welders, each
// driver on its stand-in welder, and renders the panels interactively on the server.
using EvraNix.WeldingMachine.Fronius;
using EvraNix.WeldingMachine.Fronius.CanOpen;
using Example.Components;
using EvraNix.WeldingMachine.Fronius.StandIns;
using MudBlazor.Services;
using RocketWelder.SDK.Abstractions;
using RocketWelder.SDK.Devices.Welding;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();   // MudBlazor's CSS and JS also when run outside Development
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddMudServices();
builder.Services.AddSingleton<IWeldingJobCatalog, InMemoryWeldingJobCatalog>();
builder.Services.AddSingleton<Tps5000Welder>().AddSingleton<IWaveWelder>().AddSingleton<Tps4000Welder>();
builder.Services.AddSingleton<IDevice>(s =>
    new FroniusWeldingMachine_TPS5000(new DeviceId("tps5000"), s.GetRequiredService<Tps5000Welder>()));
builder.Services.AddSingleton<IDevice>(s =>
    new FroniusIWaveWeldingMachine(new DeviceId("iwave"), s.GetRequiredService<IWaveWelder>()));
builder.Services.AddSingleton<IDevice>(s =>
    new FroniusWeldingMachine_TPS4000(new DeviceId("tps4000"), s.GetRequiredService<Tps4000Welder>()));

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();

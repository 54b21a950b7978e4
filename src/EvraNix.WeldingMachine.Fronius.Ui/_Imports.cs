#pragma warning disable ASPEXPERIMENTAL
global using System.Net.Http;
global using System.Net.Http.Json;
global using Microsoft.AspNetCore.Components;
global using Microsoft.AspNetCore.Components.Forms;
global using Microsoft.AspNetCore.Components.Routing;
global using Microsoft.AspNetCore.Components.Web;
global using static Microsoft.AspNetCore.Components.Web.RenderMode;
global using Microsoft.AspNetCore.Components.Web.Virtualization;
global using Microsoft.JSInterop;
global using EvraNix.Observable.Blazor.UI;
global using MudBlazor;
global using RocketWelder.SDK.UI;
global using EvraNix.WeldingMachine.Fronius.Ui;
global using EvraNix.WeldingMachine.Fronius.Ui.Components;
#pragma warning restore ASPEXPERIMENTAL

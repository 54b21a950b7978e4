#pragma warning disable 1591

namespace EvraNix.WeldingMachine.Fronius.Ui.Components
{
    using System;
    using System.Linq.Expressions;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
    using MudBlazor;
    using EvraNix.WeldingMachine.Fronius;
    using RocketWelder.SDK.Devices.Welding;

    public partial class JobBrowser : Microsoft.AspNetCore.Components.ComponentBase
    {
        private int _page;
        private int _group;
        private bool _manage;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<style>\n    .job-browser__grid {\n        display: grid; gap: 8px;\n        grid-template-columns: repeat(auto-fill, minmax(96px, 1fr));\n        /* five columns at most: 5 x 96 + 4 x 8 = 512 fits 600, 6 x 96 + 5 x 8 = 616 does not: 5 x 2 at 520 px and wider, wraps below */\n        max-width: 600px;\n    }\n    .job-tile {\n        min-width: 96px; min-height: 96px; padding: 8px 10px; cursor: pointer; user-select: none;\n        display: flex; flex-direction: column; gap: 2px; border-radius: 10px !important; overflow: hidden;\n    }\n    .job-tile--active { border: 3px solid var(--mud-palette-primary) !important; }\n    .job-tile--syncing { border: 3px dashed var(--mud-palette-warning) !important; }\n    .job-tile--disabled { opacity: .55; cursor: not-allowed; }\n    .job-tile--hidden { opacity: .4; }\n    .job-tile--group-active { border: 2px solid var(--mud-palette-primary) !important; }\n    .job-tile--selected-group { background: rgba(248,189,38,.10) !important; }\n    .job-tile__head { display: flex; align-items: center; gap: 4px; }\n    .job-tile__num { font-size: 1.4rem; font-weight: 700; font-variant-numeric: tabular-nums; }\n    .job-tile__title { font-size: .95rem; font-weight: 600; white-space: nowrap; overflow: hidden; text-overflow: ellipsis; }\n    .job-tile__sub { font-size: .8rem; opacity: .75; }\n    .job-tile__exp { font-size: .7rem; color: var(--mud-palette-warning); text-transform: uppercase; letter-spacing: .05em; }\n    .job-browser__bar { display: flex; flex-wrap: wrap; gap: 8px; align-items: center; }\n</style>");
            var welderId = Vm.Welder.Id;
            var catalog = Controller.Catalog;
            var max = Vm.MaxSelectableJob;
            var active = Vm.Welder.JobNumberSignal.HasValue ? Vm.JobNumber : -1;
            var groups = JobBrowserModel.Groups(catalog.Groups(welderId), _page, active, max);
            var view = Controller.View;
            var tiles = JobBrowserModel.Jobs(Controller.Jobs(_group), active, view.SyncingJob, max, _manage);
            var scanBlocked = Vm.ProbeBlocker != JobProbeStop.None || view.IsScanning;
            var catalogGroups = catalog.Groups(welderId);
            var groupName = catalogGroups != null && _group < catalogGroups.Count ? catalogGroups[_group].Name : null;
            __builder.OpenComponent<global::MudBlazor.MudPaper>(1);
            __builder.AddComponentParameter(2, "Outlined", (object)(true));
            __builder.AddComponentParameter(3, "Class", (object)("pa-3 mb-3"));
            __builder.AddComponentParameter(4, "data-testid", (object)("job-browser"));
            __builder.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenElement(6, "div");
                __builder2.AddAttribute(7, "class", "job-browser__bar mb-2");
                __builder2.OpenComponent<global::MudBlazor.MudText>(8);
                __builder2.AddAttribute(9, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(Typo.subtitle1));
                __builder2.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(11, "<strong>Groups</strong>");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(12, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudSpacer>(13);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(14, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudButton>(15);
                __builder2.AddAttribute(16, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(Variant.Outlined));
                __builder2.AddAttribute(17, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(Size.Large));
                __builder2.AddAttribute(18, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(scanBlocked));
                __builder2.AddAttribute(19, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ScanAllAsync)));
                __builder2.AddAttribute(20, "StartIcon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(global::MudBlazor.Icons.Material.Filled.ManageSearch));
                __builder2.AddAttribute(21, "data-testid", "scan-all");
                __builder2.AddAttribute(22, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(23, "Scan all");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(24, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudButton>(25);
                __builder2.AddAttribute(26, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(_manage ? Variant.Filled : Variant.Outlined));
                __builder2.AddAttribute(27, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(_manage ? Color.Secondary : Color.Default));
                __builder2.AddAttribute(28, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(Size.Large));
                __builder2.AddAttribute(29, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _manage = !_manage)));
                __builder2.AddAttribute(30, "StartIcon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(global::MudBlazor.Icons.Material.Filled.Edit));
                __builder2.AddAttribute(31, "data-testid", "manage");
                __builder2.AddAttribute(32, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(33, "Manage");
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(34, "\n\n    ");
                __builder2.OpenElement(35, "div");
                __builder2.AddAttribute(36, "class", "job-browser__grid mb-2");
                __builder2.AddAttribute(37, "data-testid", "group-grid");
                foreach (var g in groups)
                {
                    __builder2.OpenComponent<global::MudBlazor.MudPaper>(38);
                    __builder2.AddAttribute(39, "Outlined", (object)(true));
                    __builder2.AddAttribute(40, "Class", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(GroupClass(g)));
                    __builder2.AddAttribute(41, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnGroupTileAsync(g)));
                    __builder2.AddAttribute(42, "role", "button");
                    __builder2.AddAttribute(43, "tabindex", "0");
                    __builder2.AddAttribute(44, "data-testid", "group-tile");
                    __builder2.AddAttribute(45, "data-group", (object)(g.Number));
                    __builder2.AddAttribute(46, "data-active", (object)(g.ContainsActive ? "true" : "false"));
                    __builder2.AddAttribute(47, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.OpenElement(48, "div");
                        __builder3.AddAttribute(49, "class", "job-tile__head");
                        __builder3.OpenElement(50, "span");
                        __builder3.AddAttribute(51, "class", "job-tile__num");
                        __builder3.AddContent(52, g.Number);
                        __builder3.CloseElement();
                        if (g.ContainsActive)
                        {
                            __builder3.OpenComponent<global::MudBlazor.MudIcon>(53);
                            __builder3.AddAttribute(54, "Icon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(global::MudBlazor.Icons.Material.Filled.FiberManualRecord));
                            __builder3.AddAttribute(55, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(Size.Small));
                            __builder3.AddAttribute(56, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(Color.Primary));
                            __builder3.CloseComponent();
                        }
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(57, "\n                ");
                        __builder3.OpenElement(58, "div");
                        __builder3.AddAttribute(59, "class", "job-tile__title");
                        __builder3.AddContent(60, (g.Name ?? ""));
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(61, "\n                ");
                        __builder3.OpenElement(62, "div");
                        __builder3.AddAttribute(63, "class", "job-tile__sub");
                        __builder3.AddContent(64, g.CountText);
                        __builder3.CloseElement();
                    }
                    ));
                    __builder2.CloseComponent();
                }
                __builder2.CloseElement();
                __builder2.AddMarkupContent(65, "\n\n    ");
                __builder2.OpenElement(66, "div");
                __builder2.AddAttribute(67, "class", "job-browser__bar mb-3");
                __builder2.OpenComponent<global::MudBlazor.MudIconButton>(68);
                __builder2.AddAttribute(69, "Icon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(global::MudBlazor.Icons.Material.Filled.ChevronLeft));
                __builder2.AddAttribute(70, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(Variant.Outlined));
                __builder2.AddAttribute(71, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(Size.Large));
                __builder2.AddAttribute(72, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(_page == 0));
                __builder2.AddAttribute(73, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _page--)));
                __builder2.AddAttribute(74, "aria-label", "Previous groups");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(75, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudText>(76);
                __builder2.AddAttribute(77, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(Typo.body1));
                __builder2.AddAttribute(78, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(79, "Groups ");
                    __builder3.AddContent(80, JobBrowserModel.PageLabel(_page, max));
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(81, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudIconButton>(82);
                __builder2.AddAttribute(83, "Icon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(global::MudBlazor.Icons.Material.Filled.ChevronRight));
                __builder2.AddAttribute(84, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(Variant.Outlined));
                __builder2.AddAttribute(85, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(Size.Large));
                __builder2.AddAttribute(86, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(_page >= JobBrowserModel.PageCount(max) - 1));
                __builder2.AddAttribute(87, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _page++)));
                __builder2.AddAttribute(88, "aria-label", "Next groups");
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(89, "\n\n    ");
                __builder2.OpenElement(90, "div");
                __builder2.AddAttribute(91, "class", "job-browser__bar mb-2");
                __builder2.OpenComponent<global::MudBlazor.MudText>(92);
                __builder2.AddAttribute(93, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(Typo.subtitle1));
                __builder2.AddAttribute(94, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenElement(95, "strong");
                    __builder3.AddContent(96, "Group ");
                    __builder3.AddContent(97, _group);
                    __builder3.AddContent(98, groupName == null ? "" : " · " + groupName);
                    __builder3.CloseElement();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(99, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudSpacer>(100);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(101, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudButton>(102);
                __builder2.AddAttribute(103, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(Variant.Outlined));
                __builder2.AddAttribute(104, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(Size.Large));
                __builder2.AddAttribute(105, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(scanBlocked));
                __builder2.AddAttribute(106, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ScanGroupAsync)));
                __builder2.AddAttribute(107, "StartIcon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(global::MudBlazor.Icons.Material.Filled.Search));
                __builder2.AddAttribute(108, "data-testid", "scan-group");
                __builder2.AddAttribute(109, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(110, "Scan group");
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(111, "\n\n    ");
                __builder2.OpenElement(112, "div");
                __builder2.AddAttribute(113, "class", "job-browser__grid");
                __builder2.AddAttribute(114, "data-testid", "job-grid");
                foreach (var t in tiles)
                {
                    __builder2.OpenComponent<global::MudBlazor.MudPaper>(115);
                    __builder2.AddAttribute(116, "Outlined", (object)(true));
                    __builder2.AddAttribute(117, "Class", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(JobClass(t)));
                    __builder2.AddAttribute(118, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnJobTileAsync(t)));
                    __builder2.AddAttribute(119, "role", "button");
                    __builder2.AddAttribute(120, "tabindex", "0");
                    __builder2.AddAttribute(121, "data-testid", "job-tile");
                    __builder2.AddAttribute(122, "data-job", (object)(t.Number));
                    __builder2.AddAttribute(123, "data-state", (object)(t.State));
                    __builder2.AddAttribute(124, "data-active", (object)(t.IsActive ? "true" : "false"));
                    __builder2.AddAttribute(125, "data-syncing", (object)(t.IsSyncing ? "true" : "false"));
                    __builder2.AddAttribute(126, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.OpenElement(127, "div");
                        __builder3.AddAttribute(128, "class", "job-tile__head");
                        __builder3.OpenElement(129, "span");
                        __builder3.AddAttribute(130, "class", "job-tile__num");
                        __builder3.AddContent(131, t.Number);
                        __builder3.CloseElement();
                        if (t.IsActive)
                        {
                            __builder3.OpenComponent<global::MudBlazor.MudIcon>(132);
                            __builder3.AddAttribute(133, "Icon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(global::MudBlazor.Icons.Material.Filled.RadioButtonChecked));
                            __builder3.AddAttribute(134, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(Size.Small));
                            __builder3.AddAttribute(135, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(Color.Primary));
                            __builder3.CloseComponent();
                        }
                        if (t.IsSyncing)
                        {
                            __builder3.OpenComponent<global::MudBlazor.MudProgressCircular>(136);
                            __builder3.AddAttribute(137, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(Size.Small));
                            __builder3.AddAttribute(138, "Indeterminate", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                            __builder3.AddAttribute(139, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(Color.Warning));
                            __builder3.CloseComponent();
                        }
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(140, "\n                ");
                        __builder3.OpenElement(141, "div");
                        __builder3.AddAttribute(142, "class", "job-tile__title");
                        __builder3.AddContent(143, t.Title);
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(144, "\n                ");
                        __builder3.OpenElement(145, "div");
                        __builder3.AddAttribute(146, "class", "job-tile__sub");
                        __builder3.AddContent(147, t.State != JobTileState.Populated ? t.Subtitle ?? JobBrowserModel.StateText(t.State) : (t.Subtitle ?? ""));
                        __builder3.CloseElement();
                        if (t.Experimental)
                        {
                            __builder3.AddMarkupContent(148, "<div class=\"job-tile__exp\">experimental</div>");
                        }
                    }
                    ));
                    __builder2.CloseComponent();
                }
                __builder2.CloseElement();
                if (view.IsScanning)
                {
                    __builder2.OpenComponent<global::MudBlazor.MudStack>(149);
                    __builder2.AddAttribute(150, "Row", (object)(true));
                    __builder2.AddAttribute(151, "AlignItems", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.AlignItems?>(AlignItems.Center));
                    __builder2.AddAttribute(152, "Spacing", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(2));
                    __builder2.AddAttribute(153, "Class", (object)("mt-3"));
                    __builder2.AddAttribute(154, "data-testid", (object)("scan-progress"));
                    __builder2.AddAttribute(155, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.OpenComponent<global::MudBlazor.MudProgressLinear>(156);
                        __builder3.AddAttribute(157, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(Color.Primary));
                        __builder3.AddAttribute(158, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(Size.Large));
                        __builder3.AddAttribute(159, "Style", (object)("flex:1"));
                        __builder3.AddAttribute(160, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Double>(view.Total == 0 ? 0d : 100d * view.Done / view.Total));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(161, "\n            ");
                        __builder3.OpenComponent<global::MudBlazor.MudText>(162);
                        __builder3.AddAttribute(163, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(Typo.body1));
                        __builder3.AddAttribute(164, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.AddContent(165, view.Done);
                            __builder4.AddContent(166, " / ");
                            __builder4.AddContent(167, view.Total);
                        }
                        ));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(168, "\n            ");
                        __builder3.OpenComponent<global::MudBlazor.MudButton>(169);
                        __builder3.AddAttribute(170, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(Variant.Outlined));
                        __builder3.AddAttribute(171, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(Color.Error));
                        __builder3.AddAttribute(172, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(Size.Large));
                        __builder3.AddAttribute(173, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Controller.CancelScan)));
                        __builder3.AddAttribute(174, "data-testid", "scan-cancel");
                        __builder3.AddAttribute(175, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.AddContent(176, "Cancel");
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                }
                else
                {
                    var blocker = Vm.ProbeBlocker;
                    if (blocker != JobProbeStop.None)
                    {
                        __builder2.OpenComponent<global::MudBlazor.MudText>(177);
                        __builder2.AddAttribute(178, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(Typo.caption));
                        __builder2.AddAttribute(179, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(Color.Warning));
                        __builder2.AddAttribute(180, "Class", (object)("d-block mt-2"));
                        __builder2.AddAttribute(181, "data-testid", (object)("probe-blocker"));
                        __builder2.AddAttribute(182, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                            __builder3.AddContent(183, JobProbeTexts.Refusal(blocker, active, max));
                        }
                        ));
                        __builder2.CloseComponent();
                    }
                }
                var banner = view.Banner;
                if (banner is not null)
                {
                    __builder2.OpenComponent<global::MudBlazor.MudAlert>(184);
                    __builder2.AddAttribute(185, "Severity", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Severity>(view.BannerIsWarning ? Severity.Warning : Severity.Success));
                    __builder2.AddAttribute(186, "Class", (object)("mt-3"));
                    __builder2.AddAttribute(187, "ShowCloseIcon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                    __builder2.AddAttribute(188, "CloseIconClicked", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<MudBlazor.MudAlert>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MudBlazor.MudAlert>(this, Controller.ClearBanner)));
                    __builder2.AddAttribute(189, "data-testid", "scan-banner");
                    __builder2.AddAttribute(190, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.AddContent(191, banner);
                    }
                    ));
                    __builder2.CloseComponent();
                }
                var warning = view.ScanWarning;
                if (warning is not null)
                {
                    __builder2.OpenComponent<global::MudBlazor.MudAlert>(192);
                    __builder2.AddAttribute(193, "Severity", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Severity>(Severity.Warning));
                    __builder2.AddAttribute(194, "Class", (object)("mt-2"));
                    __builder2.AddAttribute(195, "data-testid", "scan-warning");
                    __builder2.AddAttribute(196, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.AddContent(197, warning);
                    }
                    ));
                    __builder2.CloseComponent();
                }
            }
            ));
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591

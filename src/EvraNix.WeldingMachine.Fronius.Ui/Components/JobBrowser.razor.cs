/*
 * Backs a welder job browser: it picks the starting group and page from the active job, then
 * handles group and job tile clicks. Outside manage mode a group click only changes the shown
 * group, and a job click passes the job number to OnSelect. In manage mode clicks open dialogs,
 * and their results are written to the controller's catalog through SaveAsync. The rendering code
 * reads _group, _page and _manage, which these handlers change.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using EvraNix.WeldingMachine.Fronius;
using RocketWelder.SDK.Devices.Welding;
using EvraNix.WeldingMachine.Fronius.Ui.Components;

namespace EvraNix.WeldingMachine.Fronius.Ui.Components;

public partial class JobBrowser
{
	[Parameter, EditorRequired] public FroniusWelderViewModel Vm { get; set; } = default!;
	[Parameter, EditorRequired] public JobPanelController Controller { get; set; } = default!;
	[Parameter, EditorRequired] public Func<int, Task> OnSelect { get; set; } = default!;

	protected override void OnInitialized()
	{
		// Without a job number signal the browser opens at job 0, which is the first group.
		var active = Vm.Welder.JobNumberSignal.HasValue ? Vm.JobNumber : 0;
		// Integer division gives the active job's group, clamped to the last group that holds a
		// selectable job.
		_group = Math.Min(active / JobBrowserModel.JobsPerGroup, JobBrowserModel.LastGroup(Vm.MaxSelectableJob));
		// The page is taken from the group's first job number.
		_page = JobBrowserModel.PageOf(_group * JobBrowserModel.JobsPerGroup);
	}

	[Inject] IDialogService Dialogs { get; set; } = default!;
	[Inject] ISnackbar Snackbar { get; set; } = default!;

	string GroupClass(GroupTileView g)
		=> "job-tile" + (g.ContainsActive ? " job-tile--group-active" : "")
			+ (g.Number == _group ? " job-tile--selected-group" : "");

	/// <summary>
	/// Tiles are marked disabled only outside manage mode, because in manage mode a click opens a
	/// dialog instead of selecting.
	/// </summary>
	string JobClass(JobTileView t)
		=> "job-tile" + (t.IsActive ? " job-tile--active" : "")
			+ (t.IsSyncing ? " job-tile--syncing" : "")
			+ (t.Hidden ? " job-tile--hidden" : "")
			+ (!_manage && (!Vm.CanSelectJob || t.State == JobTileState.NotSelectable) ? " job-tile--disabled" : "");

	async Task OnGroupTileAsync(GroupTileView g)
	{
		if (!_manage)
		{
			_group = g.Number;
			return;
		}
		var choice = await PanelDialogs.ManageAsync(Dialogs, $"Group {g.Number}",
			ManageKind.Group, false);
		// A cancelled dialog gives null, which ends here just like any action other than Rename.
		if (choice?.Action != ManageAction.Rename)
			return;
		var name = await PanelDialogs.NameAsync(Dialogs, $"Name group {g.Number}", g.Name, true);
		if (name is not null)
			await SaveAsync(() => Controller.Catalog.NameGroupAsync(Vm.Welder.Id, g.Number, name.Name));
	}

	async Task OnJobTileAsync(JobTileView t)
	{
		if (!_manage)
		{
			if (t.State != JobTileState.NotSelectable && Vm.CanSelectJob)
				await OnSelect(t.Number);
			return;
		}
		var job = Controller.Catalog.Job(Vm.Welder.Id, t.Number);
		// The dialog gets the job's current hidden flag. A null choice matches no case and does
		// nothing.
		var choice = await PanelDialogs.ManageAsync(Dialogs, $"Job {t.Number}", ManageKind.Job, job.Hidden);
		switch (choice?.Action)
		{
			case ManageAction.Rename:
			{
				var name = await PanelDialogs.NameAsync(Dialogs, $"Name job {t.Number}", job.Name, true);
				if (name is not null)
					await SaveAsync(() => Controller.Catalog.NameJobAsync(Vm.Welder.Id, t.Number, name.Name));
				break;
			}
			case ManageAction.Hide:
				await SaveAsync(() => Controller.Catalog.HideJobAsync(Vm.Welder.Id, t.Number, true));
				break;

			case ManageAction.Unhide:
				await SaveAsync(() => Controller.Catalog.HideJobAsync(Vm.Welder.Id, t.Number, false));
				break;
		}
	}

	async Task ScanGroupAsync()
		=> await Controller.ScanGroupAsync(_group);

	async Task ScanAllAsync()
		=> await Controller.ScanAllAsync();

	async Task SaveAsync(Func<Task> write)
	{
		try
		{
			await write();
		}
		catch (Exception ex)
		{
			// The error is shown in a snackbar and not rethrown, so the click handler still
			// completes normally.
			Snackbar.Add(JobProbeTexts.NotSaved(ex.Message), Severity.Error);
		}
	}
}

/*
 * Lists the workouts of the workout template group held in CurrentLog and lets the user open,
 * edit, rename, reset, delete or start each one. OnBeforeShow fills default equipment settings,
 * takes the group's template list into workouts and copies it into workoutItems, the collection
 * the list view shows. For a featured program, OnAppearing offers once to apply the program's
 * settings; accepting sets isAppliedSettings and copies the first exercise's timer into
 * "timer_remaining", then refreshes the slide menu. Row actions show or hide buttons by their
 * position in the row's StackLayout, so the XAML must keep that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Acr.UserDialogs;
using SolmeVel.Helpers;
using SolmeVel.Message;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Collections.ObjectModel;
using SegmentedControl.FormsPlugin.Abstractions;

using SolmeVel.Layout;
using SolmeVel.Controls;
using SolmeVel.Resx;
using Plugin.Toast;

namespace SolmeVel.Screens.Workouts
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChooseYourWorkoutTemplateInGroup : SolmeVelPage
	{
		/// <summary>
		/// Holds the same list object as the current group's WorkoutTemplates, so removing an item
		/// here also removes it from the group in CurrentLog.
		/// </summary>
		List<WorkoutTemplateModel> workouts;
        /// <summary>
        /// Bound once as the list view's ItemsSource; later Clear, Add, Insert and RemoveAt calls
        /// update the view without rebinding.
        /// </summary>
        public ObservableCollection<WorkoutTemplateModel> workoutItems = new ObservableCollection<WorkoutTemplateModel>();
        /// <summary>
        /// Set only when the user accepts the settings prompt in OnAppearing; OnBeforeShow reads it
        /// to decide whether to apply the first exercise's timer.
        /// </summary>
        bool isAppliedSettings = false;
        public ChooseYourWorkoutTemplateInGroup ()
		{
			InitializeComponent ();
			WorkoutListView.ItemsSource = workoutItems;
            WorkoutListView.ItemTapped += WorkoutListView_ItemTapped;
            RefreshLocalized();
            // The title is re-read from resources whenever a "LocalizeUpdated" message arrives, so
            // it follows a language change while the page stays alive.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", obj => 
            {
                RefreshLocalized();
            });
        }
        private void RefreshLocalized()
        {
            Title = AppResources.ChooseWorkout;
        }
        public override async void OnBeforeShow()
        {
            base.OnBeforeShow();
            DependencyService.Get<IFirebase>().SetScreenName("choose_workout");
            try
            {
                try
                {
                    // On a return visit the old rows are cleared before reloading; on first show
                    // workouts is still null and nothing is cleared.
                    if (workouts != null)
                    {
                        workoutItems.Clear();
                    }
                }
                catch (Exception)
                {

                }
                // At this point workouts still holds the previous list, or is null on first show,
                // in which case nothing happens.
                await UpdateWorkoutList();
                // Each equipment setting is written only when absent, so choices the user already
                // saved are kept; values are stored as the strings "true" and "false".
                if (LocalDBManager.Instance.GetDBSetting("Equipment") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("Equipment", "false");
                }
                if (LocalDBManager.Instance.GetDBSetting("ChinUp") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("ChinUp", "true");
                }
                if (LocalDBManager.Instance.GetDBSetting("Dumbbell") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("Dumbbell", "true");
                }
                if (LocalDBManager.Instance.GetDBSetting("Plate") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("Plate", "true");
                }
                if (LocalDBManager.Instance.GetDBSetting("Pully") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("Pully", "true");
                }
                workouts = CurrentLog.Instance.CurrentWorkoutTemplateGroup.WorkoutTemplates;
                try
                {
                    if (isAppliedSettings)
                    {
                        // The timer is applied only when the first exercise has a non-null timer
                        // whose string form is not empty; an empty group throws at First() and the
                        // empty catch skips the timer step.
                        if (workouts.First().Exercises.First().Timer != null && !string.IsNullOrEmpty(Convert.ToString(workouts.First().Exercises.First().Timer)))
                        {
                            LocalDBManager.Instance.SetDBSetting("timer_remaining", workouts.First().Exercises.First().Timer.ToString());
                            LocalDBManager.Instance.SetDBSetting("timer_autoset", "false");
                            SetFeaturedTimer();
                        }
                    }
                }
                catch (Exception)
                {

                }
                // Rebuilds the rows from the group's current templates taken just above.
                await UpdateWorkoutList();
            }
            catch (Exception)
            {
                // Any exception from loading lands here and is shown as a connection error.
                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError, null, null);
            }
        }
        /// <summary>
        /// Hides the four action controls at positions 0 to 3 and shows the control at position 4
        /// again, undoing OnContextMenuClicked.
        /// </summary>
        void OnCancelClicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var parent = (StackLayout)button.Parent;

            parent.Children[0].IsVisible = false;
            parent.Children[1].IsVisible = false;
            parent.Children[2].IsVisible = false;
            parent.Children[3].IsVisible = false;
            parent.Children[4].IsVisible = true;
        }
        /// <summary>
        /// Reveals the row's four action controls at positions 0 to 3 and hides the control at
        /// position 4 that opened them.
        /// </summary>
        void OnContextMenuClicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var parent = (StackLayout)button.Parent;

            parent.Children[0].IsVisible = true;
            parent.Children[1].IsVisible = true;
            parent.Children[2].IsVisible = true;
            parent.Children[3].IsVisible = true;
            parent.Children[4].IsVisible = false;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // For a group that is not a featured program the flag is cleared and no prompt is
            // shown.
            if (CurrentLog.Instance.CurrentWorkoutTemplateGroup.IsFeaturedProgram == false)
            {
                isAppliedSettings = false;
                return;
            }
            // No prompt is shown when the root of the navigation stack is MePage.
            if (Navigation.NavigationStack.First() is SolmeVel.Screens.Me.MePage)
            {
                return;
            }
            // App.IsFeaturedPopup is set before the dialog opens, so the prompt appears once and
            // is skipped on later appearances while the flag stays true.
            if (App.IsFeaturedPopup == true)
                return;
            isAppliedSettings = false;
            var config = new ConfirmConfig
            {
                Title = "",
                Message = "Change exercise and timer settings for " + CurrentLog.Instance.CurrentWorkoutTemplateGroup.Label + "?",
                OkText = "Change settings",
                CancelText = AppResources.Cancel,
                OnAction = async (ok) =>
                {
                    if (ok)
                    {
                        isAppliedSettings = true;
                        // The server update for the program is awaited before the local timer is
                        // set from the first exercise.
                        await SolmeVelRestClient.Instance.UpdateSettingsForProgram(CurrentLog.Instance.CurrentWorkoutTemplateGroup.ProgramId);
                        try
                        {
                            if (workouts.First().Exercises.First().Timer != null && !string.IsNullOrEmpty(Convert.ToString(workouts.First().Exercises.First().Timer)))
                            {
                                LocalDBManager.Instance.SetDBSetting("timer_remaining", workouts.First().Exercises.First().Timer.ToString());
                                LocalDBManager.Instance.SetDBSetting("timer_autoset", "false");
                                SetFeaturedTimer();
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            };
            App.IsFeaturedPopup = true;
            UserDialogs.Instance.Confirm(config);
            return;
        }
        public async void OnEdit(Object sender, EventArgs e)
        {
            var button = (Button)sender;
            // A template parameter opens its exercise editor; any other parameter is cast to a
            // group model and opens the workout order editor.
            if (button.CommandParameter is WorkoutTemplateModel)
            {
                var model = (WorkoutTemplateModel)button.CommandParameter;
                CurrentLog.Instance.CurrentWorkoutTemplate = model;
                await PagesFactory.PushAsync<AddExercisesToWorkoutPage>();
            }
            else
            {
                var model = (WorkoutTemplateGroupModel)button.CommandParameter;
                CurrentLog.Instance.CurrentWorkoutTemplateGroup = model;
                await PagesFactory.PushAsync<AddWorkoutToWorkoutOrderPage>();
            }
        }
        public void OnRename(Object sender, EventArgs e)
        {
            var button = (Button)sender;
            if (button.CommandParameter is WorkoutTemplateModel)
            {
                var model = (WorkoutTemplateModel)button.CommandParameter;
                var config = new PromptConfig
                {
                    InputType = InputType.Default,
                    IsCancellable = true,
                    Title = string.Format("{0} \"{1}\"", AppResources.Rename, model.Label),
                    Placeholder = AppResources.TapToEnterNewName,
                    OkText = AppResources.Rename,
                    OnAction = (response) =>
                    {
                        if (response.Ok)
                        {
                            RenameWorkoutTemplateAction(model, response.Text);
                        }
                    }
                };
                UserDialogs.Instance.Prompt(config);
            }
        }
        /// <summary>
        /// Replaces the row at the same position after a successful rename so the list view redraws
        /// the changed label; the index is taken before the label is changed.
        /// </summary>
        async void RenameWorkoutTemplateAction(WorkoutTemplateModel model, string newLabel)
        {
            var itemIndex = workoutItems.IndexOf(model);
            model.Label = newLabel;
            var r = await SolmeVelRestClient.Instance.RenameWorkoutTemplate(model);
            if (r.Result)
            {
                workoutItems.RemoveAt(itemIndex);
                workoutItems.Insert(itemIndex, model);
            }
        }
        public void OnReset(Object sender, EventArgs e)
        {
            var button = (Button)sender;
            if (button.CommandParameter is WorkoutTemplateModel)
            {
                var model = (WorkoutTemplateModel)button.CommandParameter;
                // Only a template parameter is stored and closes the row's action buttons; the
                // settings page is pushed in both cases.
                CurrentLog.Instance.WorkoutTemplateSettings = model;
                OnCancelClicked(sender, e);
            }
            PagesFactory.PushAsync<WorkoutSettingsPage>();
        }
        public void OnDelete(Object sender, EventArgs e)
        {
            var button = (Button)sender;
            if (button.CommandParameter is WorkoutTemplateModel)
            {
                var model = (WorkoutTemplateModel)button.CommandParameter;
                var config = new ConfirmConfig { Title = AppResources.DeleteWorkout, Message = string.Format("{0} \"{1}\"?", AppResources.PermanentlyDelete, model.Label), OkText = AppResources.Delete, CancelText = AppResources.Cancel };
                config.OnAction = (obj) =>
                {
                    if (obj == true)
                    {
                        DeleteWorkoutTemplateAction(model);
                    }
                };
                UserDialogs.Instance.Confirm(config);
            }
        }
        /// <summary>
        /// The group's order is first sent without this template, then the template itself is
        /// deleted; on success it is removed from both the shown rows and the group's list.
        /// </summary>
        async void DeleteWorkoutTemplateAction(WorkoutTemplateModel model)
        {
            var itemIndex = workoutItems.IndexOf(model);
            await WorkoutIsInProgram(model);
            var r = await SolmeVelRestClient.Instance.DeleteWorkoutTemplateModel(model);
            if (r.Result)
            {
                workoutItems.RemoveAt(itemIndex);
                workouts.Remove(model);
            }
        }
        /// <summary>
        /// Builds the group's new order by keeping every template that is not the one being
        /// deleted, e.g. A, B, C with B deleted sends A, C under the current group's Id.
        /// </summary>
        async Task WorkoutIsInProgram(WorkoutTemplateModel model)
        {
            try
            {
                List<WorkoutTemplateModel> lstWorkouts = new List<WorkoutTemplateModel>();
                foreach (var workouttemplate in workouts)
                {
                    if (workouttemplate != model)
                    {
                        lstWorkouts.Add(workouttemplate);
                    }
                }
                var workoutGroupModel = new WorkoutTemplateGroupModel
                {
                    Id = CurrentLog.Instance.CurrentWorkoutTemplateGroup.Id,
                    WorkoutTemplates = lstWorkouts
                };
                await SolmeVelRestClient.Instance.CreateNewWorkoutTemplateOrder(workoutGroupModel);
            }
            catch (Exception)
            {
            }
        }
        // The rest timer in the slide menu shows the featured program's rest time, just stored
        // in "timer_remaining".
        void SetFeaturedTimer()
        {
            (SlideMenu as RightSideMasterPage)?.Refresh();
        }
        /// <summary>
        /// Contains no awaits, so it finishes synchronously and returns a completed task; with null
        /// workouts the rows are left untouched.
        /// </summary>
        async Task UpdateWorkoutList()
        {
            if (workouts == null)
            {
                return;
            }
            // Clearing before copying keeps rows from being doubled when the method runs twice in
            // one OnBeforeShow.
            workoutItems.Clear();
            foreach (var item in workouts)
            {
                workoutItems.Add(item);
            }
        }

        private async void WorkoutListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Only a workout with at least one exercise can start; its first exercise becomes the
            // current exercise before the exercise page is pushed.
            if (((WorkoutTemplateModel)e.Item).Exercises.Count > 0)
            {
                CurrentLog.Instance.CurrentWorkoutTemplate = (WorkoutTemplateModel)e.Item;
                CurrentLog.Instance.WorkoutTemplateCurrentExercise = ((WorkoutTemplateModel)e.Item).Exercises.First();
                CurrentLog.Instance.WorkoutStarted = true;
                await PagesFactory.PushAsync<CyravioChooseYourWorkoutExercisePage>();
            }
            else
            {
                // The alert is not awaited, so the handler returns while the dialog is still open.
                UserDialogs.Instance.AlertAsync("No exercise exist in this workout.", "Error!", "OK", null);
            }
        }
    }
}

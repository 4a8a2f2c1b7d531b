/*
 * Shows the user's own workout templates, fetched from the server according to the locally stored
 * equipment settings, as a selectable list. Ticked templates are written into the shared
 * CurrentLog.Instance.CurrentWorkoutTemplateGroup before moving to ChooseWorkoutOrder. The list is
 * rebuilt each time the page is about to appear, and ticks are pre-filled from whatever that
 * shared group already holds.
 */
using Xamarin.Forms;
using System;
using System.Linq;
using SolmeVelWebApiSharedModel;
using SolmeVel.Resx;
using Acr.UserDialogs;
using System.Threading.Tasks;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using Xamarin.Essentials;

namespace SolmeVel.Screens.Workouts
{

    public partial class AddWorkoutToWorkoutOrderPage : SolmeVelPage
    {
        /// <summary>
        /// Bound as the list view's ItemsSource, so adding or clearing items here updates the
        /// screen directly.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<SelectableWorkoutTemplateModel> workoutItems = new System.Collections.ObjectModel.ObservableCollection<SelectableWorkoutTemplateModel>();

        public AddWorkoutToWorkoutOrderPage()
        {
            InitializeComponent();

            WorkoutListView.ItemsSource = workoutItems;
            NextButton.Clicked += NextButton_Clicked;

            RefreshLocalized();
            // Re-applies the title and button text whenever a language change message arrives, so
            // the page follows a language switch while it stays on the stack.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) => {
                RefreshLocalized();
            });
        }

        void RefreshLocalized()
        {
            Title = AppResources.ChooseWorkout;

            NextButton.Text = AppResources.Next;
        }

        public async override void OnBeforeShow()
        {
            base.OnBeforeShow();
            DependencyService.Get<IFirebase>().SetScreenName("add_wotkout_to_workout_order");

            // Runs on every appearance, so returning to the page reloads the list and re-derives
            // the ticks from the current group.
            await UpdateExerciseList();
        }

        private void Handle_Toggled(object sender, ToggledEventArgs e)
        {
        }

        private async void NextButton_Clicked(object sender, EventArgs e)
        {
            // Replaces the group's list rather than appending, so the earlier choice is dropped;
            // with nothing ticked the group ends up with an empty list.
            CurrentLog.Instance.CurrentWorkoutTemplateGroup.WorkoutTemplates = new System.Collections.Generic.List<WorkoutTemplateModel>();
            // Templates are added in list order, not in the order they were ticked.
            foreach (var template in workoutItems.Where(i => i.IsSelected))
            {
                CurrentLog.Instance.CurrentWorkoutTemplateGroup.WorkoutTemplates.Add(template);
            }

            await PagesFactory.PushAsync<ChooseWorkoutOrder>(false);
        }

        async Task UpdateExerciseList()
        {
            // Cleared before the request, so a failed fetch leaves the list empty or only partly
            // filled.
            workoutItems.Clear();
            try
            {
                // Missing settings get defaults here so the .Value reads below always find a
                // stored entry; Equipment defaults to off and the others to on.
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

                // Each flag is true only when the stored value is exactly "true".
                var templates = (await SolmeVelRestClient.Instance.GetCustomizedUserWorkout(new EquipmentModel
                {
                    IsEquipmentEnabled = LocalDBManager.Instance.GetDBSetting("Equipment").Value == "true",
                    IsChinUpBarEnabled = LocalDBManager.Instance.GetDBSetting("ChinUp").Value == "true",
                    IsPullyEnabled = LocalDBManager.Instance.GetDBSetting("Pully").Value == "true",
                    IsPlateEnabled = LocalDBManager.Instance.GetDBSetting("Plate").Value == "true"
                })).Workouts;

                // System templates are skipped, so only user-created workouts can be chosen.
                foreach (var item in templates.Where(w => !w.IsSystemExercise))
                {
                    var itemViewModel = new SelectableWorkoutTemplateModel();
                    itemViewModel.Id = item.Id;
                    itemViewModel.IsSystemExercise = item.IsSystemExercise;
                    itemViewModel.Label = item.Label;
                    // When the group's Id is -1 nothing is pre-ticked; otherwise an item is ticked
                    // if its Id is already in the group, e.g. group ids {5, 9} tick item 9.
                    itemViewModel.IsSelected = CurrentLog.Instance.CurrentWorkoutTemplateGroup.Id != -1 ? CurrentLog.Instance.CurrentWorkoutTemplateGroup.WorkoutTemplates.Select(ex => ex.Id).Contains(item.Id) : false;
                    workoutItems.Add(itemViewModel);
                }
            }
            catch (Exception e)
            {
                // Any failure, not only a network error, is reported as a connection problem.
                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.Error);
            }
        }
    }

    /// <summary>
    /// Derives from WorkoutTemplateModel, so ticked items can be placed straight into the group's
    /// template list.
    /// </summary>
    public class SelectableWorkoutTemplateModel : WorkoutTemplateModel
    {
        public bool IsSelected { get; set; }
    }
}

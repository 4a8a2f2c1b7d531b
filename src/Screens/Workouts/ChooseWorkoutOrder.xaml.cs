/*
 * Shows the current workout template group's templates in a reorderable list and saves that order
 * to the server. Each time the page appears, UpdateExerciseList copies the group's templates from
 * CurrentLog.Instance into WorkoutItems, which backs the list view. The save button either saves
 * at once or opens a ProgramListPopup that holds a reference to this page. SaveWorkout writes
 * WorkoutItems back into the group before sending it, so the on-screen order is the one stored.
 * All state is shared with other screens through CurrentLog.Instance.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using SolmeVel.Layout;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using SolmeVelWebApiSharedModel;
using SolmeVel.Resx;
using Plugin.Settings;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Acr.UserDialogs;
using System.Globalization;
using SolmeVel.Views;
using Rg.Plugins.Popup.Services;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using SolmeVel.Effects;
using SolmeVel.Message;
using SolmeVel.Helpers;
using Plugin.GoogleClient;

namespace SolmeVel.Screens.Workouts
{
    public partial class ChooseWorkoutOrder : SolmeVelPage
    {
        /// <summary>
        /// This is the list view's item source, so any reordering done here is the order that
        /// SaveWorkout later sends.
        /// </summary>
        public ObservableListCollection<WorkoutTemplateModel> WorkoutItems = new ObservableListCollection<WorkoutTemplateModel>();
        public ChooseWorkoutOrder()
        {
            InitializeComponent();
            ExerciseListView.ItemsSource = WorkoutItems;
            SaveWorkoutButton.Clicked += NextButton_Clicked;
            RefreshLocalized();
            // The title and button text are refreshed whenever a LanguageChangeMessage arrives
            // under "LocalizeUpdated".
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
             {
                 RefreshLocalized();
             });
        }

        private void RefreshLocalized()
        {
            Title = AppResources.ChoosePrograms;
            SaveWorkoutButton.Text = AppResources.SaveProgram;

        }

        public async override void OnBeforeShow()
        {
            base.OnBeforeShow();

            DependencyService.Get<IFirebase>().SetScreenName("choose_workout_order");

            // The list is reloaded on every showing, so changes made to the group on other screens
            // appear here.
            await UpdateExerciseList();
        }

        public async void TakeOrderLevel(int programid, string programName)
        {
            // The chosen program id is stored before branching. An id of -1 saves straight away,
            // and any other id first asks how many workouts to count.
            CurrentLog.Instance.CurrentWorkoutTemplateGroup.NextProgramId = programid;
            if (programid == -1)
            {
                try
                {
                    SaveWorkout();
                }
                catch (Exception)
                {

                }

            }

            else
            {

                var popup = new PromptConfig
                {
                    OnTextChanged = ExerciseRepsPopup_OnTextChanged,
                    InputType = InputType.Number,
                    IsCancellable = true,
                    Title = "",
                    Message = "How many workouts before switching to that program automatically?",
                    Placeholder = "Enter level here",
                    OkText = AppResources.Ok,
                    OnAction = async countResponse =>
                    {
                        // Input that is blank or below 1 reopens the same prompt with the same
                        // arguments. For example, "0" prompts again, while "3" sets
                        // RequiredWorkoutToLevelUp to 3 and saves.
                        if (countResponse.Ok)
                        {
                            //validate
                            if (String.IsNullOrWhiteSpace(countResponse.Value)
                                || Convert.ToDecimal(countResponse.Value, CultureInfo.InvariantCulture) < 1)
                            {
                                TakeOrderLevel(programid, programName);
                                return;
                            }

                            var workoutCount = Convert.ToInt32(countResponse.Value, CultureInfo.InvariantCulture);

                            if (workoutCount >= 0)
                            {
                                CurrentLog.Instance.CurrentWorkoutTemplateGroup.RequiredWorkoutToLevelUp = workoutCount;
                                SaveWorkout();
                            }

                        }
                    }

                };

                UserDialogs.Instance.Prompt(popup);
            }
        }

        private async void NextButton_Clicked(object sender, EventArgs e)
        {
            try
            {

                // A group whose Id is -1 skips the leveling popup and is saved directly in the
                // else branch.
                if (CurrentLog.Instance.CurrentWorkoutTemplateGroup.Id != -1)
                {

                    // With no programs in the order list to pick from, there is nothing to level
                    // into, so the order is saved immediately.
                    if (CurrentLog.Instance.workoutOrderItems.Count == 0)
                    {
                        this.SaveWorkout();
                        return;
                    }

                    var LevelingPopup = new ProgramListPopup();


                    //Remove the program we are changing, since it cannot lead to its own level
                    if (CurrentLog.Instance.workoutOrderItems != null)
                    {
                        // This removes the item from the shared CurrentLog list itself, not from a
                        // copy, so it stays removed for later users of that list.
                        var editingProgram = CurrentLog.Instance.workoutOrderItems.Where(x => x.Id == CurrentLog.Instance.CurrentWorkoutTemplateGroup.Id).FirstOrDefault();
                        if (editingProgram != null)
                        {
                            CurrentLog.Instance.workoutOrderItems.Remove(editingProgram);
                        }
                    }

                    // The popup receives a new collection built from the already filtered list,
                    // plus this page so it can call back into it.
                    LevelingPopup.workoutOrderItems = new ObservableCollection<WorkoutTemplateGroupModel>(CurrentLog.Instance.workoutOrderItems);
                    LevelingPopup._chooseYourCustomWorkout = this;
                    LevelingPopup.ProgramName = "";
                    LevelingPopup.setDataSource();
                    await PopupNavigation.Instance.PushAsync(LevelingPopup);
                    return;
                }
                else
                {
                    SaveWorkout();
                }
            }
            catch (Exception)
            {
            }
        }

        private async void SaveWorkout()
        {

            // The group's templates are cleared and refilled from WorkoutItems, which makes the
            // server receive the order the user arranged.
            CurrentLog.Instance.CurrentWorkoutTemplateGroup.WorkoutTemplates.Clear();
            foreach (var exercise in WorkoutItems)
            {
                CurrentLog.Instance.CurrentWorkoutTemplateGroup.WorkoutTemplates.Add(exercise);
            }

            var result = await SolmeVelRestClient.Instance.CreateNewWorkoutTemplateOrder(CurrentLog.Instance.CurrentWorkoutTemplateGroup);

            // On success the app navigates to ChooseYourCustomWorkoutPage. Any other result shows
            // the internet-connection error and stays on this page.
            if (result.Result == true)
            {
                await PagesFactory.PushAsync<ChooseYourCustomWorkoutPage>(false);
            }
            else
            {
                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.Error);
            }

        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();
        }
        //http://stackoverflow.com/questions/7122073/java-arraylist-how-to-move-an-item-forward-backwards
        private void MoveWorkoutTemplate(WorkoutTemplateModel m, string UpDown, Button button)
        {

            // IndexOf locates the item. Any UpDown value other than "up" moves it down. In a list
            // of 3, "up" on index 0 does nothing and "up" on index 1 moves it to 0. The down bound
            // uses the group's template count, which equals WorkoutItems.Count after
            // UpdateExerciseList copies it.
            int oldPosition = WorkoutItems.IndexOf(m);

            if (UpDown == "up")
            {
                if (oldPosition - 1 >= 0)
                {
                    WorkoutItems.Move(oldPosition, oldPosition - 1);
                }
            }
            else
            {
                if (oldPosition + 1 < CurrentLog.Instance.CurrentWorkoutTemplateGroup.WorkoutTemplates.Count)
                {
                    WorkoutItems.Move(oldPosition, oldPosition + 1);
                }
            }

        }

        private async Task UpdateExerciseList()
        {


            // Clearing first keeps repeated showings from adding the same templates twice.
            WorkoutItems.Clear();
            try
            {

                foreach (var exercise in CurrentLog.Instance.CurrentWorkoutTemplateGroup.WorkoutTemplates)
                {
                    WorkoutItems.Add(exercise);
                }
            }
            catch (Exception e)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.Error);
            }
        }

    }
}

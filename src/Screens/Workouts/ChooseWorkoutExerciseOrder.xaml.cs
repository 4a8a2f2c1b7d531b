/*
 * Shows the exercises of the current workout template in a list, lets them be reordered, and saves
 * that order. Each time the page is shown, the template's exercises are copied into exerciseItems,
 * which backs the list view. Saving writes the list's order back into the template. Then it either
 * stores the template's exercises in the local map keyed by template Id, persists it through the
 * app's contexts and pops back, or drops any local entry and sends the template to the REST
 * client. The title and button text follow language-change messages.
 */
using Acr.UserDialogs;
using SolmeVel.Effects;
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVelWebApiSharedModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using System.Threading.Tasks;
using SolmeVel.Helpers;
using SolmeVel.Message;

namespace SolmeVel.Screens.Workouts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseWorkoutExerciseOrder : SolmeVelPage
    {
        /// <summary>
        /// Working copy bound to the list view; its order, changed in place by Move, is the order
        /// that gets saved.
        /// </summary>
        public ObservableListCollection<ExerciceModel> exerciseItems = new ObservableListCollection<ExerciceModel>();

        public ChooseWorkoutExerciseOrder()
        {
            InitializeComponent();

            ExerciseListView.ItemsSource = exerciseItems;
            ExerciseListView.ItemTapped += ExerciseListView_ItemTapped;
            SaveWorkoutButton.Clicked += NextButton_Clicked;

            RefreshLocalized();
            // Re-applies the localized texts whenever a "LocalizeUpdated" message arrives, so the
            // page follows a language switch while it stays open.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });

            exerciseItems.CollectionChanged += (sender, e) =>
            {
            };
        }

        private void RefreshLocalized()
        {
            Title = AppResources.ChooseOrder;
            SaveWorkoutButton.Text = AppResources.SaveWorkout;

        }

        public override async void OnBeforeShow()
        {
            base.OnBeforeShow();

            DependencyService.Get<IFirebase>().SetScreenName("choose_workout_exercise_order");

            // Reloads on every show, so unsaved reorderings are replaced by the template's current
            // order.
            await UpdateExerciseList();
        }

        private async void NextButton_Clicked(object sender, EventArgs e)
        {
            // Clearing and re-adding makes the template hold the displayed order, e.g. [A,B,C]
            // with C moved up becomes [A,C,B] in the template too.
            CurrentLog.Instance.CurrentWorkoutTemplate.Exercises.Clear();
            foreach (var item in exerciseItems)
            {
                CurrentLog.Instance.CurrentWorkoutTemplate.Exercises.Add(item);
            }

            if (CurrentLog.Instance.WorkoutsByExercise == null)
            {
                CurrentLog.Instance.WorkoutsByExercise = new Dictionary<long, List<ExerciceModel>>();
            }

            if (CurrentLog.Instance.IsAddingExerciseLocally)
            {
                // Replaces an existing entry through the indexer, since Add would throw on a
                // duplicate key.
                if(CurrentLog.Instance.WorkoutsByExercise.ContainsKey(CurrentLog.Instance.CurrentWorkoutTemplate.Id))
                {
                    // Stores a reference to the template's own Exercises list, not a copy.
                    CurrentLog.Instance.WorkoutsByExercise[CurrentLog.Instance.CurrentWorkoutTemplate.Id] = CurrentLog.Instance.CurrentWorkoutTemplate.Exercises;
                }
                else
                {
                    CurrentLog.Instance.WorkoutsByExercise.Add(CurrentLog.Instance.CurrentWorkoutTemplate.Id, CurrentLog.Instance.CurrentWorkoutTemplate.Exercises);
                }

                ((App)Xamarin.Forms.Application.Current).WorkoutListContexts.WorkoutsByExercise =
                    CurrentLog.Instance.WorkoutsByExercise;

                ((App)Xamarin.Forms.Application.Current).WorkoutListContexts.SaveContexts();

                CurrentLog.Instance.IsAddedExercises = true;
                await PagesFactory.PopToPage<CyravioChooseYourWorkoutExercisePage>(false);
            }
            else
            {
                // When not adding locally, any local entry for this template Id is removed before
                // the template goes to the server.
                if (CurrentLog.Instance.WorkoutsByExercise.ContainsKey(CurrentLog.Instance.CurrentWorkoutTemplate.Id))
                {
                    CurrentLog.Instance.WorkoutsByExercise.Remove(CurrentLog.Instance.CurrentWorkoutTemplate.Id);
                }

                var result = await SolmeVelRestClient.Instance.CreateNewWorkoutTemplate(
                    CurrentLog.Instance.CurrentWorkoutTemplate);

                // A null response and a false Result both end in the connection alert.
                if (result != null && result.Result)
                {
                    await PagesFactory.PushAsync<ChooseYourCustomWorkoutPage>(false);
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection,
                        AppResources.Error);
                }
            }
        }

        void ExerciseListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }
        void OnBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();

            if (((BindableObject)sender).BindingContext == null)
                return;

            var m = (ExerciceModel)((BindableObject)sender).BindingContext;
        }

        /// <summary>
        /// "up" moves the item one place toward the start and any other value moves it one place
        /// down. For example, with [A,B,C], moving B "up" gives Move(1,0) and [B,A,C]. The first
        /// item can't go up, and a down move is bounded by the template's exercise count.
        /// </summary>
        void MoveExercise(ExerciceModel m, string UpDown, Xamarin.Forms.Button button)
        {
            var index = exerciseItems.IndexOf(m);

            if (UpDown == "up")
            {
                if (index - 1 >= 0)
                {
                    exerciseItems.Move(index, index - 1);
                }
            }
            else
            {
                if (index + 1 < CurrentLog.Instance.CurrentWorkoutTemplate.Exercises.Count)
                {
                    exerciseItems.Move(index, index + 1);
                }
            }

        }

        private async Task UpdateExerciseList()
        {
            // Clearing first keeps repeated shows from duplicating items.
            exerciseItems.Clear();

            try
            {
                foreach (var item in CurrentLog.Instance.CurrentWorkoutTemplate.Exercises)
                {
                    exerciseItems.Add(item);
                }
            }
            catch (Exception ex)
            {
                // Any exception while copying shows a generic alert and keeps whatever items were
                // already added.
                await UserDialogs.Instance.AlertAsync("Please check your Internet connection and try again. If this problem persists, please contact support.", "Error !");
            }
        }
    }
}

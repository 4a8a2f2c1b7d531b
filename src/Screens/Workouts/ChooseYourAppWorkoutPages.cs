/*
 * Shows the app's own workouts of one kind in a list, picking them from the user's workout list by
 * a label prefix that each subclass passes to the base constructor. On every OnBeforeShow the list
 * is cleared and refilled from the server. Tapping a workout that has exercises stores it, its
 * first exercise and a started flag in CurrentLog before pushing
 * CyravioChooseYourWorkoutExercisePage. The page title comes from the subclass and is set again
 * whenever "LocalizeUpdated" is broadcast.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms;

namespace SolmeVel.Screens.Workouts
{
    // The gym workouts of the app's programs, from ChooseGymOrHome's Gym tile.
    public class ChooseYourGymWorkoutPage : ChooseYourAppWorkoutPage
    {
        public ChooseYourGymWorkoutPage() : base("[Gym]")
        {
        }

        protected override string PageTitle => AppResources.Gym;
    }

    // The home gym workouts of the app's programs, from ChooseGymOrHome's Home gym tile.
    public class ChooseYourHomeWorkoutPage : ChooseYourAppWorkoutPage
    {
        public ChooseYourHomeWorkoutPage() : base("[Home]")
        {
        }

        protected override string PageTitle => AppResources.HomeGym;
    }

    // The bodyweight workouts of the app's programs, from ChooseGymOrHome's Bodyweight tile.
    public class ChooseYourBodyweightWorkoutPage : ChooseYourAppWorkoutPage
    {
        public ChooseYourBodyweightWorkoutPage() : base("Bodyweight")
        {
        }

        protected override string PageTitle => AppResources.Bodyweight;
    }

    // The workouts of the app's own programs of one kind, told apart by the start of their names
    // ("[Gym] Full-Body A", "[Home] ...", "Bodyweight 1"), adapted to the user's equipment.
    // Tapping one starts it, as on the custom workout page.
    public abstract class ChooseYourAppWorkoutPage : SolmeVelPage
    {
        /// <summary>
        /// The prefix is compared case-insensitively, so "[Gym]" matches "[gym] Full-Body A" but
        /// not "Bodyweight 1".
        /// </summary>
        readonly string labelStart;
        /// <summary>
        /// The list view is bound to this collection, so clearing or adding items updates the rows
        /// directly.
        /// </summary>
        readonly ObservableCollection<WorkoutTemplateModel> workoutItems = new ObservableCollection<WorkoutTemplateModel>();
        readonly SolmeVelListView WorkoutListView;

        protected ChooseYourAppWorkoutPage(string labelStart)
        {
            this.labelStart = labelStart;
            WorkoutListView = new SolmeVelListView
            {
                BackgroundColor = Color.Transparent,
                SeparatorColor = Color.White,
                ItemsSource = workoutItems,
                ItemTemplate = new DataTemplate(() =>
                {
                    var label = new Label { VerticalTextAlignment = TextAlignment.Center, Style = (Style)Application.Current.Resources["LabelStyle"] };
                    label.SetBinding(Label.TextProperty, nameof(WorkoutTemplateModel.Label));
                    return new ViewCell { Height = 45, View = label };
                })
            };
            WorkoutListView.ItemTapped += WorkoutListView_ItemTapped;
            Content = new StackLayout { Padding = new Thickness(20, 0, 20, 0), Children = { WorkoutListView } };

            // Sets the title once now, since the subscription below only fires on later language
            // changes.
            RefreshLocalized();
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
        }

        protected abstract string PageTitle { get; }

        void RefreshLocalized()
        {
            Title = PageTitle;
        }

        public override async void OnBeforeShow()
        {
            base.OnBeforeShow();
            // Clearing before the fetch means a failed request leaves the list empty rather than
            // showing stale items.
            workoutItems.Clear();
            try
            {
                var result = await SolmeVelRestClient.Instance.GetUserWorkout();
                // Keeps only system workouts; a null label is skipped, because StartsWith cannot
                // be called on it.
                foreach (var workout in result.Workouts.Where(w => w.IsSystemExercise && w.Label != null && w.Label.StartsWith(labelStart, StringComparison.OrdinalIgnoreCase)))
                {
                    workoutItems.Add(workout);
                }
            }
            catch (Exception)
            {
                // Any exception from the fetch or the filter lands here and is shown as a
                // connection error.
                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError, null, null);
            }
        }

        async void WorkoutListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var workout = (WorkoutTemplateModel)e.Item;
            // Rejects workouts without exercises, because First() below would throw on an empty
            // list.
            if (workout.Exercises == null || workout.Exercises.Count == 0)
            {
                await UserDialogs.Instance.AlertAsync("No exercise exist in " + workout.Label + " workout.", "Error!", "OK");
                return;
            }
            // These three CurrentLog values are the shared state set before the exercise page is
            // pushed.
            CurrentLog.Instance.CurrentWorkoutTemplate = workout;
            CurrentLog.Instance.WorkoutTemplateCurrentExercise = workout.Exercises.First();
            CurrentLog.Instance.WorkoutStarted = true;
            await PagesFactory.PushAsync<CyravioChooseYourWorkoutExercisePage>();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Screens.Demo;
using SolmeVel.Views;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms;

namespace SolmeVel.Screens.Workouts
{
    // The demo workout a new user is shown ("View program" on the home page): today's workout
    // (CurrentLog's) as exercise cards. A tap on an exercise starts the demo of a workout
    // (DemoWorkoutList.Start).
    public partial class CyravioDemoWorkoutExercisePage
    {
        DataTemplate RegularTemplate;
        DataTemplate HeaderTemplate;
        Grid NavGrid;
        RowDefinition StatusBarHeight;
        Label LblWorkoutName;
        SolmeVelButton BtnTimer;
        SolmeVelListViewCache ExerciseListView;

        // The card whose Edit menu is open, if any.
        StackLayout contextMenuStack;

        public CyravioDemoWorkoutExercisePage()
        {
            InitializeComponent();
        }

        public override void OnBeforeShow()
        {
            base.OnBeforeShow();
            var workout = CurrentLog.Instance.CurrentWorkoutTemplate;
            var exercises = workout?.Exercises ?? new List<ExerciceModel>();
            LblWorkoutName.Text = workout?.Label;
            ExerciseListView.ItemsSource = DemoWorkoutList.WithFinishTile(exercises.Select((exercise, i) => new DemoExercise((int)exercise.Id, exercise.Label, exercise.IsTimeBased)
            {
                CountNo = string.Format("{0} of {1}", i + 1, exercises.Count),
                BodyPartId = exercise.BodyPartId,
                VideoUrl = exercise.VideoUrl,
                IsSwapTarget = exercise.IsSwapTarget,
                Order = i
            }));
        }

        object LoadRegularTemplate() => CreateExerciseCell();

        object LoadHeaderTemplate() => CreateExerciseCell();

        async void Back_Clicked(object sender, EventArgs e) => await PagesFactory.PopAsync();

        // Edit workout: today's workout gets exercises added or removed.
        async void NewTapped(object sender, EventArgs e)
        {
            CurrentLog.Instance.IsAddingExerciseLocally = true;
            await PagesFactory.PushAsync<AddExercisesToWorkoutPage>();
        }

        async void PlateTapped(object sender, EventArgs e)
        {
            CurrentLog.Instance.CurrentWeight = App.PCWeight;
            await PopupNavigation.Instance.PushAsync(new PlateCalculatorPopup());
        }

        void TimerTapped(object sender, EventArgs e) => SlideTimerAction();

        void OnBindingContextChanged(object sender, EventArgs e) => DemoWorkoutList.SizeCell(sender);

        async void CellHeaderTapped(object sender, EventArgs e) => await DemoWorkoutList.Start(Navigation);

        void OnContextMenuClicked(object sender, EventArgs e) => contextMenuStack = DemoWorkoutList.ShowMenu(sender, contextMenuStack);

        void ListTapped(object sender, EventArgs e) => contextMenuStack = DemoWorkoutList.HideMenu(contextMenuStack);

        async void OnVideo(object sender, EventArgs e)
        {
            ListTapped(sender, e);
            await DemoWorkoutList.PlayVideo(sender);
        }

        // The demo changes nothing of today's workout: swapping, restoring, a deload, a challenge
        // and the exercise's settings only close the menu.
        void OnSwap(object sender, EventArgs e) => ListTapped(sender, e);

        void OnRestore(object sender, EventArgs e) => ListTapped(sender, e);

        void OnDeload(object sender, EventArgs e) => ListTapped(sender, e);

        void OnChallenge(object sender, EventArgs e) => ListTapped(sender, e);

        void OnReset(object sender, EventArgs e) => ListTapped(sender, e);

        // A demo saves nothing: back to the page it was opened from.
        async void SaveWorkoutButton_Clicked(object sender, EventArgs e) => await PagesFactory.PopAsync();
    }
}

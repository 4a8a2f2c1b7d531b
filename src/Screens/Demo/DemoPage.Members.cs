using System;
using System.Threading.Tasks;
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVel.Services;
using Xamarin.Forms;

namespace SolmeVel.Screens.Demo
{
    // The demo's training page (the TrainingPage DemoWorkoutPage waits for): shown under the demo's
    // popup, then filled with the demo's exercises (Populate), whose sets the user logs here.
    public partial class DemoPage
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

        public DemoPage()
        {
            InitializeComponent();
        }

        // The loaders InitializeComponent hands the templates: each makes the exercise cell.
        class rf
        {
            public object[] parentValues;
            public DemoPage root;

            public object LoadDataTemplate() => root.CreateExerciseCell();
        }

        class rg : rf
        {
        }

        // Shows the demo's exercises, then the finish tile.
        public Task Populate()
        {
            LblWorkoutName.Text = AppResources.TryAWorkout;
            ExerciseListView.ItemsSource = DemoWorkoutList.WithFinishTile(DemoUser.User.Exercises);
            return Task.CompletedTask;
        }

        void OnBindingContextChanged(object sender, EventArgs e) => DemoWorkoutList.SizeCell(sender);

        void CellHeaderTapped(object sender, EventArgs e) => DemoWorkoutList.ToggleSets(sender);

        void OnContextMenuClicked(object sender, EventArgs e) => contextMenuStack = DemoWorkoutList.ShowMenu(sender, contextMenuStack);

        void ListTapped(object sender, EventArgs e) => contextMenuStack = DemoWorkoutList.HideMenu(contextMenuStack);

        async void OnVideo(object sender, EventArgs e)
        {
            ListTapped(sender, e);
            await DemoWorkoutList.PlayVideo(sender);
        }

        // The demo's exercises are not the user's: swapping, restoring, a deload, a challenge and
        // the exercise's settings only close the menu.
        void OnSwap(object sender, EventArgs e) => ListTapped(sender, e);

        void OnRestore(object sender, EventArgs e) => ListTapped(sender, e);

        void OnDeload(object sender, EventArgs e) => ListTapped(sender, e);

        void OnChallenge(object sender, EventArgs e) => ListTapped(sender, e);

        void OnReset(object sender, EventArgs e) => ListTapped(sender, e);

        void Menu_Clicked(object sender, EventArgs e) => SlideGeneralHomeAction();

        // The demo's workout is done: its exercises are shown done (DemoPage3) in place of this
        // page.
        async void SaveWorkoutButton_Clicked(object sender, EventArgs e)
        {
            foreach (var exercise in DemoUser.User.Exercises)
                ExerciseCombinationService.SetFinishedExerciseAndUpdateView(exercise);
            // This page's own navigation goes nowhere once it is closed: the app's is used.
            var navigation = Application.Current.MainPage.Navigation;
            await navigation.PopModalAsync(false);
            await navigation.PushModalAsync(new DemoPage3(), false);
        }
    }
}

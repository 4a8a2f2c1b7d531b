using System;
using SolmeVel.Layout;
using SolmeVel.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SolmeVel.Screens.Demo
{
    // The demo done (DemoPage's Finish and save workout): the demo's exercises, each done.
    public partial class DemoPage3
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

        public DemoPage3()
        {
            InitializeComponent();
            // The exercise cell of both templates comes from the plan page's loader.
            var cells = new HeaderDataTemplateSelectorPlanPage { root = this };
            ((IDataTemplate)RegularTemplate).LoadTemplate = cells.LoadDataTemplate;
            ((IDataTemplate)HeaderTemplate).LoadTemplate = cells.LoadDataTemplate;
            LblWorkoutName.Text = AppResources.TryAWorkout;
            ExerciseListView.ItemsSource = DemoUser.User.Exercises;
        }

        sealed partial class HeaderDataTemplateSelectorPlanPage
        {
            internal DemoPage3 root;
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
    }
}

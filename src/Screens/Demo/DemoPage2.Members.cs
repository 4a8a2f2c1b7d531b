using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SolmeVel.Screens.Demo
{
    // The demo's exercise page (the ExercisePage DemoWorkoutPage shows first): one exercise, open
    // on its sets.
    public partial class DemoPage2
    {
        // The card whose Edit menu is open, if any.
        StackLayout contextMenuStack;

        public DemoPage2(ExerciseDataModel model)
        {
            InitializeComponent();
            LblWorkoutName.Text = model.Exercise.Label;
            ExerciseListView.ItemsSource = new List<DemoExercise> { model.Exercise };
            if (!model.Exercise.IsNextExercise)
                DemoWorkoutList.Open(model.Exercise);
        }

        object LoadRegularTemplate() => CreateExerciseCell();

        object LoadHeaderTemplate() => CreateExerciseCell();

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

        // The page shows no finish tile; the demo goes on on its training page.
        async void SaveWorkoutButton_Clicked(object sender, EventArgs e) => await Navigation.PopModalAsync(false);
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using SolmeVel.Helpers;
using SolmeVel.Screens.Workouts;
using SolmeVel.Services;
using SolmeVel.Views;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms;

namespace SolmeVel.Screens.Demo
{
    // What the demo workout's pages (CyravioDemoWorkoutExercisePage, DemoWorkoutPage, DemoPage,
    // DemoPage2, DemoPage3) do with their list of exercise cards: each card is a DemoExercise,
    // whose rows are its sets (SetsDemoCell) while it is open.
    public static class DemoWorkoutList
    {
        // The demo starts over: its training page (DemoPage), empty, with the demo's popup
        // (DemoWorkoutPage) over it, both shown modally.
        public static async Task Start(INavigation navigation)
        {
            DemoUser.User.Exercises.Clear();
            WorkoutData.NewSession();
            await navigation.PushModalAsync(new DemoPage(), false);
            await PopupNavigation.Instance.PushAsync(new DemoWorkoutPage());
        }

        // The exercises' cards, then the finish tile.
        public static ObservableCollection<DemoExercise> WithFinishTile(IEnumerable<DemoExercise> exercises) =>
            new ObservableCollection<DemoExercise>(exercises) { new DemoExercise(0, null) { IsFinishWorkoutExe = true } };

        // An exercise card is 115 high, the finish tile 90.
        public static void SizeCell(object sender)
        {
            var cell = (ViewCell)sender;
            cell.Height = (cell.BindingContext as DemoExercise)?.IsFinishWorkoutExe == true ? 90 : 115;
        }

        // A tap on a card opens it on its sets, or closes it when it is open.
        public static void ToggleSets(object sender)
        {
            var exercise = ((BindableObject)sender).BindingContext as DemoExercise;
            if (exercise == null || exercise.IsFinishWorkoutExe)
                return;
            if (exercise.IsNextExercise)
            {
                exercise.Clear();
                exercise.IsNextExercise = false;
                return;
            }
            Open(exercise);
        }

        public static void Open(DemoExercise exercise)
        {
            foreach (var set in exercise.Sets)
                exercise.Add(set);
            exercise.IsNextExercise = true;
        }

        // A card's Edit button shows the card's menu in its place: Video when the exercise has
        // one, Swap (Restore for an exercise swapped in), Deload and Challenge for the open
        // exercise, and More. A menu open on another card closes first. Gives the menu now open.
        public static StackLayout ShowMenu(object sender, StackLayout open)
        {
            HideMenu(open);
            var menu = (StackLayout)((Button)sender).Parent;
            var exercise = (DemoExercise)((Button)sender).CommandParameter;
            menu.Children[0].IsVisible = !string.IsNullOrEmpty(exercise.VideoUrl);
            menu.Children[1].IsVisible = !exercise.IsSwapTarget;
            menu.Children[2].IsVisible = exercise.IsSwapTarget;
            menu.Children[3].IsVisible = exercise.IsNextExercise;
            menu.Children[4].IsVisible = exercise.IsNextExercise;
            menu.Children[5].IsVisible = true;
            menu.Children[6].IsVisible = false;
            return menu;
        }

        // Closes the menu open, if any: only the Edit button shows again. Gives null, no menu
        // being open.
        public static StackLayout HideMenu(StackLayout open)
        {
            if (open == null)
                return null;
            for (int i = 0; i < 6; i++)
                open.Children[i].IsVisible = false;
            open.Children[6].IsVisible = true;
            return null;
        }

        // The video of the exercise of the card whose Video button was tapped.
        public static async Task PlayVideo(object sender)
        {
            var exercise = (DemoExercise)((Button)sender).CommandParameter;
            CurrentLog.Instance.VideoExercise = new ExerciceModel { Id = exercise.Id, Label = exercise.Label, VideoUrl = exercise.VideoUrl };
            await PagesFactory.PushAsync<ExerciseVideoPage>();
        }
    }
}

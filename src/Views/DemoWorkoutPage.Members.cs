using System;
using Rg.Plugins.Popup.Services;
using SolmeVel.Screens.Demo;
using Xamarin.Forms;

namespace SolmeVel.Views
{
    // The demo's popup over its training page (DemoWorkoutList.Start): a tap on its list builds the
    // demo's exercises (ListTapped), which its list then shows.
    public partial class DemoWorkoutPage
    {
        // The card whose Edit menu is open, if any.
        StackLayout contextMenuStack;

        object LoadRegularTemplate() => CreateExerciseCell();

        object LoadHeaderTemplate() => CreateExerciseCell();

        void OnBindingContextChanged(object sender, EventArgs e) => DemoWorkoutList.SizeCell(sender);

        void CellHeaderTapped(object sender, EventArgs e) => DemoWorkoutList.ToggleSets(sender);

        void OnContextMenuClicked(object sender, EventArgs e) => contextMenuStack = DemoWorkoutList.ShowMenu(sender, contextMenuStack);

        void HideContextMenu() => contextMenuStack = DemoWorkoutList.HideMenu(contextMenuStack);

        async void OnVideo(object sender, EventArgs e)
        {
            HideContextMenu();
            await DemoWorkoutList.PlayVideo(sender);
        }

        // The demo's exercises are not the user's: swapping, restoring, a deload, a challenge and
        // the exercise's settings only close the menu.
        void OnSwap(object sender, EventArgs e) => HideContextMenu();

        void OnRestore(object sender, EventArgs e) => HideContextMenu();

        void OnDeload(object sender, EventArgs e) => HideContextMenu();

        void OnChallenge(object sender, EventArgs e) => HideContextMenu();

        void OnReset(object sender, EventArgs e) => HideContextMenu();

        // The list shows no finish tile; the demo goes on on its training page.
        async void SaveWorkoutButton_Clicked(object sender, EventArgs e) => await PopupNavigation.PopAsync();
    }
}

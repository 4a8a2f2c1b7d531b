using System;
using System.Collections.ObjectModel;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVel.Screens.Workouts;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms;

namespace SolmeVel.Views
{
    // Picks the program a custom program switches to once it is done: one of the user's other
    // programs, or none. The page that opened it (the custom workouts page for a new program,
    // the workout order page for an edited one) then goes on with TakeOrderLevel(program id,
    // ProgramName); -1 stands for none.
    public class ProgramListPopup : PopupPage
    {
        readonly ListView programList;

        public ObservableCollection<WorkoutTemplateGroupModel> workoutOrderItems { get; set; } = new ObservableCollection<WorkoutTemplateGroupModel>();

        // The page that opened the popup: a ChooseYourCustomWorkoutPage or a ChooseWorkoutOrder.
        public SolmeVelPage _chooseYourCustomWorkout;

        public string ProgramName { get; set; }

        public ProgramListPopup()
        {
            Title = "Switch to which program next?";
            programList = new SolmeVelListView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var label = new Label { VerticalTextAlignment = TextAlignment.Center, Style = (Style)Application.Current.Resources["LabelStyle"] };
                    label.SetBinding(Label.TextProperty, nameof(WorkoutTemplateGroupModel.Label));
                    return new ViewCell { Height = 45, View = label };
                })
            };
            programList.ItemTapped += (sender, e) => Choose((int)((WorkoutTemplateGroupModel)e.Item).Id);

            var noneButton = new SolmeVelButton { Text = AppResources.Skip, Style = (Style)Application.Current.Resources["buttonStyle"] };
            noneButton.Clicked += (sender, e) => Choose(-1);

            Content = new StackLayout { Padding = new Thickness(20), Children = { programList, noneButton } };
        }

        public void setDataSource()
        {
            programList.ItemsSource = workoutOrderItems;
        }

        async void Choose(int programId)
        {
            await PopupNavigation.Instance.PopAsync();
            if (_chooseYourCustomWorkout is ChooseYourCustomWorkoutPage customWorkoutPage)
                customWorkoutPage.TakeOrderLevel(programId, ProgramName);
            else if (_chooseYourCustomWorkout is ChooseWorkoutOrder workoutOrderPage)
                workoutOrderPage.TakeOrderLevel(programId, ProgramName);
        }
    }
}

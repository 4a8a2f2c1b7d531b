/*
 * Builds a cell: a red, rounded frame holding an "Add exercises" button above a grid where a
 * transparent "Finish and save workout" button is layered over an orange finish image. Each call
 * creates new controls and subscribes them to the page's NewTapped and SaveWorkoutButton_Clicked
 * handlers.
 */
using System.ComponentModel;

using SolmeVel.Constants;
using SolmeVel.Layout;
using Xamarin.Forms;

namespace SolmeVel.Screens.Workouts
{
    public partial class CyravioSingleExercisePage : SolmeVelPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Nothing is cached, so every call allocates a separate control tree with its own event
        /// subscriptions.
        /// </summary>
        private object LoadDataTemplate()
        {
            var colorBlue = AppThemeConstants.BlueColor;

            var addExercisesButton = new SolmeVelButton
            {
                Text = "Add exercises",
                TextColor = colorBlue,
                BackgroundColor = Color.Transparent
            };
            addExercisesButton.Clicked += NewTapped;

            // The -2 horizontal margin lets the image extend two units past each side of the grid,
            // and AspectFill crops the image rather than leaving gaps.
            var finishImage = new Image
            {
                Margin = new Thickness(-2, 0),
                Source = "finishSet_orange.png",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill,
            };
            Grid.SetRow(finishImage, 0);
            Grid.SetColumn(finishImage, 0);

            var saveWorkoutButton = new SolmeVelButton
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Finish and save workout",
                HeightRequest = 50,
                BackgroundColor = Color.Transparent,
            };
            // The button shares row 0 and column 0 with finishImage. It is added after the image,
            // so it draws on top, and its transparent background lets the image show through as
            // its face.
            Grid.SetRow(saveWorkoutButton, 0);
            Grid.SetColumn(saveWorkoutButton, 0);
            saveWorkoutButton.Clicked += SaveWorkoutButton_Clicked;

            return new ViewCell
            {
                Height = 130,
                View = new Frame
                {
                    Margin = new Thickness(8, 10, 8, 0),
                    HasShadow = false,
                    CornerRadius = 4,
                    BackgroundColor = Color.Red,
                    HeightRequest = 90,
                    Padding = new Thickness(15, 5, 15, 10),
                    Content = new StackLayout
                    {
                        StyleId = "StackSets",
                        Spacing = 0,

                        Children =
                        {
                            addExercisesButton,
                            new Grid
                            {
                                Margin  = new Thickness(0, 4, 0, 0),
                                Children =
                                {
                                    finishImage,
                                    saveWorkoutButton,
                                }
                            },
                        }
                    }
                }
            };
        }
    }
}

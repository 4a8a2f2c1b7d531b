using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolmeVel.Layout;
using SolmeVel.Constants;
using SolmeVel.Helpers;
using Acr.UserDialogs;
using Plugin.LatestVersion;
using Rg.Plugins.Popup.Extensions;
using XFShapeView;

namespace SolmeVel.Screens.Exercises
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaveSetPage : SolmeVelPage
    {
        // Kept out of the build (ANOTHER_SET_MODEL is never defined, here and below): the
        // constructor, OnAppearing, SaveSet_Clicked and WeightEntry_Unfocused below repeat what
        // SaveSetPage.xaml.cs and SaveSetPage.Handlers define, and the other fields and methods work on
        // another set model (ExerciseSet, ExerciseState) and on tooltip and database services
        // this app does not have.
#if ANOTHER_SET_MODEL
        #region fields

        private bool IsFinal;
        private bool _isNextExercise;
        private ExerciseSet _previousSet;
        private ExerciseSet _newExerciseSet;

        private string _preferredWeightUnit = "";
        private decimal _weightInc;

        Boolean flag;
        
        #endregion


#endif

        #region controls

        private Label DoLabel;
        private Label DoLabel2;
        private Label LblReps;
        private SolmeVelButton RepsLess;
        private DrEntry RepsEntry;
        private SolmeVelButton RepsMore;
        private SolmeVelButton SaveSet;
        private Label LblWeight;
        private SolmeVelButton WeightLess;
        private DrEntry WeightEntry;
        private SolmeVelButton WeightMore;
        private SolmeVelListView SetListView;
        private SolmeVelButton FinishedButton;
        private SolmeVelButton SupersetButton;

        #endregion


#if ANOTHER_SET_MODEL
        #region constructors

        public SaveSetPage()
        {
            InitializeComponent();

            // Each row shows the set's ToString text and carries a Delete context action whose
            // parameter is the bound set.
            SetListView.ItemTemplate = new DataTemplate(() =>
            {
                //Change the color of the text when its selected
                var label = new Label() { TextColor = AppThemeConstants.OffBlackColor };
                var textCell = new TextCell();
                textCell.SetBinding(TextCell.TextProperty, new Binding(".", stringFormat: "{0}"));
                

                var deleteAction = new MenuItem
                {
                    Text = AppResources.Delete,
                    CommandParameter = new Binding("."),
                    BackgroundColor = AppThemeConstants.DeleteColor
                };

                textCell.ContextActions.Add(deleteAction);

                return textCell;
            });
        }

        #endregion
#endif


        #region layout

        private static Style GetStyle(string key)
        {
            return (Style)Application.Current.Resources[key];
        }

        /// <summary>
        /// The page is built in code. The grid has reps in row 0, weight in row 1, and the save
        /// button spanning both columns in row 2.
        /// </summary>
        private void InitializeComponent()
        {
            // header labels
            DoLabel = new Label
            {
                Style = GetStyle("LabelStyle"),
                TextColor = AppThemeConstants.OffBlackColor,
                FontSize = 17
            };
            var doLabelLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            doLabelLayout.Children.Add(DoLabel);

            DoLabel2 = new Label
            {
                Text = "Do this now:",
                Style = GetStyle("LabelStyle"),
                TextColor = AppThemeConstants.OffBlackColor,
                FontSize = 17
            };
            var doLabel2Layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            doLabel2Layout.Children.Add(DoLabel2);

            var hiddenButton = new Button { IsVisible = false };

            // reps and weight grid
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            LblReps = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = GetStyle("LabelStyle"),
                TextColor = AppThemeConstants.OffBlackColor
            };
            Grid.SetRow(LblReps, 0);
            Grid.SetColumn(LblReps, 0);
            grid.Children.Add(LblReps);

            var repsLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(repsLayout, 0);
            Grid.SetColumn(repsLayout, 1);

            RepsLess = new SolmeVelButton
            {
                Text = "-",
                Style = GetStyle("buttonStyle"),
                Margin = new Thickness(0),
                WidthRequest = 50
            };
            repsLayout.Children.Add(RepsLess);

            RepsEntry = new DrEntry
            {
                Text = "10",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Numeric,
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 100,
                Style = GetStyle("entryStyle")
            };
            repsLayout.Children.Add(RepsEntry);

            RepsMore = new SolmeVelButton
            {
                Text = "+",
                Style = GetStyle("buttonStyle"),
                Margin = new Thickness(0),
                WidthRequest = 50
            };
            repsLayout.Children.Add(RepsMore);
            grid.Children.Add(repsLayout);

            SaveSet = new SolmeVelButton
            {
                Style = GetStyle("buttonStyle"),
                HeightRequest = 70
            };
            SaveSet.Clicked += SaveSet_Clicked;
            Grid.SetRow(SaveSet, 2);
            Grid.SetColumn(SaveSet, 0);
            Grid.SetColumnSpan(SaveSet, 2);
            grid.Children.Add(SaveSet);

            LblWeight = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = GetStyle("LabelStyle"),
                TextColor = AppThemeConstants.OffBlackColor
            };
            Grid.SetRow(LblWeight, 1);
            Grid.SetColumn(LblWeight, 0);
            grid.Children.Add(LblWeight);

            var weightLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(weightLayout, 1);
            Grid.SetColumn(weightLayout, 1);

            WeightLess = new SolmeVelButton
            {
                Text = "-",
                Style = GetStyle("buttonStyle"),
                Margin = new Thickness(0),
                WidthRequest = 50
            };
            weightLayout.Children.Add(WeightLess);

            WeightEntry = new DrEntry
            {
                Text = "10",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 100,
                Style = GetStyle("entryStyle")
            };
            WeightEntry.Unfocused += WeightEntry_Unfocused;
            weightLayout.Children.Add(WeightEntry);

            WeightMore = new SolmeVelButton
            {
                Text = "+",
                Style = GetStyle("buttonStyle"),
                Margin = new Thickness(0),
                WidthRequest = 50
            };
            weightLayout.Children.Add(WeightMore);
            grid.Children.Add(weightLayout);

            // list of sets
            SetListView = new SolmeVelListView
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.White
            };
            var listLayout = new StackLayout { VerticalOptions = LayoutOptions.StartAndExpand };
            listLayout.Children.Add(SetListView);

            var contentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };
            contentLayout.Children.Add(doLabelLayout);
            contentLayout.Children.Add(doLabel2Layout);
            contentLayout.Children.Add(hiddenButton);
            contentLayout.Children.Add(grid);
            contentLayout.Children.Add(listLayout);

            // bottom buttons
            FinishedButton = new SolmeVelButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetStyle("buttonLinkStyle")
            };
            SupersetButton = new SolmeVelButton
            {
                HorizontalOptions = LayoutOptions.End,
                Style = GetStyle("buttonLinkStyle"),
                WidthRequest = 50
            };
            var bottomLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0, 0, 0, 20)
            };
            bottomLayout.Children.Add(FinishedButton);
            bottomLayout.Children.Add(SupersetButton);

            var innerLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            innerLayout.Children.Add(contentLayout);
            innerLayout.Children.Add(bottomLayout);

            var mainLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20, 10, 20, 0)
            };
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0, 0, 1, 1));
            mainLayout.Children.Add(innerLayout);

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(mainLayout);

            Content = rootLayout;
        }

        #endregion


#if ANOTHER_SET_MODEL
        #region methods

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The tooltips are queued on the main thread, so control positions are read when the
            // action runs. They are awaited in turn, so the second shows after the first.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The tooltip is offset 20 units below the "Do this now:" label.
                await TooltipManager.ShowTooltipAsync(this, AppResources.TooltipDoExercise, new Rectangle
                {
                    X = DoLabel2.X,
                    Y = DoLabel2.Y + 20,
                    Width = DoLabel2.Width,
                    Height = DoLabel2.Height
                });
                
                await TooltipManager.ShowTooltipAsync(this, AppResources.TooltipAddYourSet, new Rectangle
                {
                    X = SetListView.X,
                    Y = SetListView.Y,
                    Width = SetListView.Width,
                    Height = SetListView.Height
                });
            });
        }

        /// <summary>
        /// A true flag blocks saving entirely and only shows an error alert, so no set is created
        /// while it stays set.
        /// </summary>
        private void SaveSet_Clicked(object sender, EventArgs e)
        {
            if (flag == true)
            {
                DisplayAlert(AppResources.Error, AppResources.ErrorSuperSetTimerNotFinish, AppResources.OK);
            }
            else
            {
                var parameters = global::SolmeVel.Experimental.ParametersAppCenter(100, true, true, "Screen", "SaveSetPage", "Method", "SaveSet_Clicked");
                AppCenterManager.TrackEvent("Method", parameters);

                // Screenによって実行する時の処理が異なるため、処理の分岐を行う。
                var setting = new SolmeVelSetting();
                var currentScreen = setting.CurrentScreen;

                // The home screen takes the first-set path, whose popup is opened with true and
                // without a back button. Every other screen takes the next-set path.
                if (currentScreen == (int)Constants.Screen.HomePage)
                {
                    SaveFirstSet();
                }
                else
                {
                    SaveNextSet();
                }
            }
        }

        private async void SaveFirstSet()
        {
            // create wasZero property
            var wasWeightZero = ExerciseState.weightValue == 0;
            var wasRepsZero = ExerciseState.repsValue == 0;

            // 於　セットの処理
            ExerciseSet updatedSet = new ExerciseSet
            {
                CourseUUID = ExerciseState.UUID,
                ExerciseId = ExerciseState.ExerciseId,
                Weight = ExerciseState.weightValue,
                Reps = ExerciseState.repsValue,
                CreatedAt = DateTime.UtcNow.ToString()
            };

            _newExerciseSet = updatedSet;

            ExerciseState.ListOfSets.Add(updatedSet);

            // Modify previous set
            if (_previousSet != null)
            {
                // shift addedAt so the sets are in proper order
                updatedSet.CreatedAt = _previousSet.CreatedAt;
                // The new set inherits the previous set's timestamp and the previous set is
                // re-stamped with now, so the two swap places in time order. Only the previous set
                // is written to the database here. The new set is saved later by the popup method.
                _previousSet.CreatedAt = DateTime.UtcNow.ToString();
                await App.Db.SaveExerciseSetAsync(_previousSet, true);
            }


            // also update set list view for visual confirmation that the set was updated!
            SetListView.ItemsSource = new List<ExerciseSet>(ExerciseState.ListOfSets);
            DisplayFirstPopup(wasWeightZero, wasRepsZero);
        }

        private async void SaveNextSet()
        {
            // create wasZero property
            var wasWeightZero = ExerciseState.weightValue == 0;
            var wasRepsZero = ExerciseState.repsValue == 0;

            // 於　セットの処理
            ExerciseSet updatedSet = new ExerciseSet
            {
                CourseUUID = ExerciseState.UUID,
                ExerciseId = ExerciseState.ExerciseId,
                Weight = ExerciseState.weightValue,
                Reps = ExerciseState.repsValue,
                CreatedAt = DateTime.UtcNow.ToString()
            };

            _newExerciseSet = updatedSet;

            ExerciseState.ListOfSets.Add(updatedSet);

            // Modify previous set
            if (_previousSet != null)
            {
                // shift addedAt so the sets are in proper order
                updatedSet.CreatedAt = _previousSet.CreatedAt;
                // The same timestamp swap as in SaveFirstSet keeps the sets ordered when this path
                // is taken.
                _previousSet.CreatedAt = DateTime.UtcNow.ToString();
                await App.Db.SaveExerciseSetAsync(_previousSet, true);
            }

            // check for vew PBs
            await PersonalBestManager.CheckPersonalBests(updatedSet, PreviousPage);

            // also update set list view for visual confirmation that the set was updated!
            SetListView.ItemsSource = new List<ExerciseSet>(ExerciseState.ListOfSets);
            DisplayPopup(wasWeightZero, wasRepsZero);
        }

        /// <summary>
        /// Unlike DisplayPopup, this hides the popup's back button and passes true as the first
        /// popup argument.
        /// </summary>
        private async void DisplayFirstPopup(Boolean wasWeightZero, Boolean wasRepsZero)
        {
            // create new popup page
            var popup = new PostSetPopupPage(true, IsFinal, _isNextExercise);

            // remove back button from popup page
            NavigationPage.SetHasBackButton(popup, false);

            // make sure user's working set is saved
            await App.Db.SaveExerciseSetAsync(_newExerciseSet);

            // check for new PBs to show BEFORE it gets uploaded to web (which updates PBs)
            var gainedNewPB = await PersonalBestManager.CheckPersonalBests(_newExerciseSet, PreviousPage);

            // remove any zero values as they were already confirmed in the vales
            // pass it to these properties which will then be passed to popup page
            if (wasWeightZero || (!wasWeightZero && !wasRepsZero))
                popup.weightValueSetCount = 1;
            // Reps count follows the same rule. For example, weight 20 and reps 0 sets only the
            // reps count, and if both values were zero, both counts are set.
            if (wasRepsZero || (!wasWeightZero && !wasRepsZero))
                popup.repsValueSetCount = 1;
            
            // show popup page
            await Navigation.PushPopupAsync(popup);
        }

        private async void DisplayPopup(Boolean wasWeightZero, Boolean wasRepsZero)
        {
            // create new popup page
            var popup = new PostSetPopupPage(false, IsFinal, _isNextExercise);

            // make sure user's working set is saved
            await App.Db.SaveExerciseSetAsync(_newExerciseSet);

            // check for new PBs to show BEFORE it gets uploaded to web (which updates PBs)
            var gainedNewPB = await PersonalBestManager.CheckPersonalBests(_newExerciseSet, PreviousPage);

            // remove any zero values as they were already confirmed in the vales
            // pass it to these properties which will then be passed to popup page
            if (wasWeightZero || (!wasWeightZero && !wasRepsZero))
                popup.weightValueSetCount = 1;
            if (wasRepsZero || (!wasWeightZero && !wasRepsZero))
                popup.repsValueSetCount = 1;

            // show popup page
            await Navigation.PushPopupAsync(popup);
        }

        public void RegisterData(ExerciseSet previousSet, bool isLastSet, bool isNextExercise)
        {
            CurrentDateNotification.CheckCurrentDateChange();
            IsFinal = isLastSet;
            _isNextExercise = isNextExercise;
            _previousSet = previousSet;
            string currentWeightUnit = UnitManager.CurrentUnit;

            // With no previous set, the unit falls back to "kg". The default increment for that
            // unit is used unless the overwrite below applies.
            _preferredWeightUnit = previousSet == null ? "kg" : previousSet.UnitText;
            _weightInc = UnitManager.GetDefaultUnitIncrement(_preferredWeightUnit);
            string preferredRepsUnit = AppResources.RepsText;

            // When the app's current unit equals the preferred unit, the step is replaced by the
            // unit difference, so the +/- buttons change weight by that amount.
            if (currentWeightUnit == _preferredWeightUnit)
                _weightInc = UnitManager.GetUnitDifference(_preferredWeightUnit);

            // fix display issues
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the unit labels get a leading space. This changes
                // _preferredWeightUnit itself, not only the label text.
                _preferredWeightUnit = " " + _preferredWeightUnit;
                preferredRepsUnit = " " + preferredRepsUnit;
            }

            LblWeight.Text = _preferredWeightUnit;
            LblReps.Text = preferredRepsUnit;

            // Every listed set is relabelled to the current unit before conversion. The conversion
            // then receives the unit just assigned, so relabelling must stay first.
            foreach (ExerciseSet set in ExerciseState.ListOfSets)
            {
                set.UnitText = UnitManager.CurrentUnitString;
                set.Weight = UnitManager.ConvertValue(set.Weight, set.UnitText);
            }

            // This binds the shared list itself, while the save paths assign a fresh copy. Adding
            // to ListOfSets alone does not refresh the view.
            this.SetListView.ItemsSource = ExerciseState.ListOfSets;
        }

        public bool CheckPBs(ExerciseSet previousSet, ExerciseSet newSet)
        {
            var newPB = false;

            // Sets with reps but no weight are compared by reps, and sets with weight but no reps
            // by weight. All others are compared by volume. The first branch that matches decides.
            if (newSet.Reps > 0 && newSet.Weight == 0 && newSet.Reps > this.maxSetRepLifetime)
                newPB = true;
            else if (newSet.Reps == 0 && newSet.Weight > 0 && newSet.Weight > this.maxSetWeightLifetime)
                newPB = true;
            else if (newSet.Volume() > this.maxSetVolumeLifetime)
                newPB = true;
            else if (previousSet == null)
                newPB = (maxSetWeightLifetime == 0 && maxSetRepLifetime == 0);

            return newPB;
        }

        #endregion

        #region get_set_methods

        public ExerciseSet GetLastSet()
        {
            return this._previousSet;
        }
        
        private void BtnWeightLess_Clicked(object sender, EventArgs e)
        {
            // The step is applied only if the result stays at or above zero. For example, weight 2
            // with step 2.5 is left at 2 rather than clamped to 0.
            if (ExerciseState.weightValue - _weightInc >= 0)
            {
                ExerciseState.weightValue -= _weightInc;
            }
        }

        private void BtnWeightMore_Clicked(object sender, EventArgs e)
        {
            ExerciseState.weightValue += _weightInc;
        }

        private void BtnRepsLess_Clicked(object sender, EventArgs e)
        {
            // Reps never go below zero. A press at 0 does nothing.
            if (ExerciseState.repsValue > 0)
            {
                ExerciseState.repsValue--;
            }
        }

        private void BtnRepsMore_Clicked(object sender, EventArgs e)
        {
            ExerciseState.repsValue += 1;
        }


        #endregion

        #region validations

        private void WeightEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // Only text equal to -1 is reset to "0". Other values, including other negatives, are
            // left as typed.
            decimal weight;
            if (decimal.TryParse(WeightEntry.Text, out weight) && weight == -1)
            {
                WeightEntry.Text = "0";
            }
        }

        #endregion
#endif
    }
}

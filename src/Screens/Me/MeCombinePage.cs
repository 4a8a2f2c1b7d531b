/*
 * Builds a statistics screen in code: two side-by-side, horizontally scrollable plot views, a
 * column of stat labels, a tappable "change program" row, and two pickers at the bottom. Tapping
 * that row shows a training options page. Once a destination is set there, the code saves the
 * chosen domain, pushes a progress slider and opens a workout program carousel. When the carousel
 * has appeared, it asks the data service to change the program and then shows a fresh copy of this
 * page. UpdateProgressCounters reads the volume record for the current program to fill the
 * next-workout labels on both helper pages.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolmeVel;
using SolmeVel.Services;
using SolmeVel.Layout;

using SolmeVelWebApiSharedModel;
using SolmeVel.Controls;
using SolmeVel.Screens.Home.WorkoutSession;
using SolmeVel.Constants;
using OxyPlot.Xamarin.Forms;
using SolmeVel.Screens.Home;
using Acr.UserDialogs;

namespace SolmeVel.Screens.Me
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MeCombinePage : SolmeVelPage
	{
		#region Initialization
		public MeCombinePage()
		{
			InitializeComponent();		
			     

		}
		#endregion

		#region Layout
		StackLayout ChartStack;
		Grid GridChart;
		ZoomableScrollview plotScroll1;
		PlotView plotView;
		ZoomableScrollview plotScroll2;
		PlotView plotViewVolume;
		Label LblProgress;
		Label LblSetsProgress;
		Label lblWorkoutsDone;
		Label lblLiftedCount;
		Label lblLevel;
		Label lblProgram;
		Label lblWorkout;
		Label LblTimeFrame;
		StackLayout PickerStack;
		Picker ExericsesPicker;
		Picker DatePicker;

		/// <summary>
		/// Each of the three style keys must exist in the application resources, because the lookup
		/// indexes the dictionary directly.
		/// </summary>
		void InitializeComponent()
		{
			var onBoardingLabelStyle = (Style)Application.Current.Resources["OnBoardingLabelStyle"];
			var boldLabelStyle = (Style)Application.Current.Resources["BoldLabelStyle"];
			var pickerStyle = (Style)Application.Current.Resources["PickerStyle"];

			plotView = new PlotView
			{
				IsEnabled = false,
				IsVisible = true,
				VerticalOptions = LayoutOptions.Start,
				HeightRequest = 250
			};
			plotScroll1 = new ZoomableScrollview
			{
				Orientation = ScrollOrientation.Horizontal,
				Content = plotView
			};
			Grid.SetColumn(plotScroll1, 0);

			plotViewVolume = new PlotView
			{
				IsEnabled = false,
				IsVisible = true,
				VerticalOptions = LayoutOptions.Start,
				HeightRequest = 250
			};
			plotScroll2 = new ZoomableScrollview
			{
				Orientation = ScrollOrientation.Horizontal,
				Content = plotViewVolume
			};
			Grid.SetColumn(plotScroll2, 1);

			GridChart = new Grid { HeightRequest = 175 };
			GridChart.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			GridChart.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			GridChart.Children.Add(plotScroll1);
			GridChart.Children.Add(plotScroll2);

			LblProgress = new Label
			{
				Text = "",
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Style = onBoardingLabelStyle
			};
			LblSetsProgress = new Label
			{
				Text = "",
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Style = onBoardingLabelStyle
			};
			lblWorkoutsDone = new Label
			{
				Margin = new Thickness(0, 0, 0, 0),
				IsVisible = false,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Style = onBoardingLabelStyle
			};
			lblLiftedCount = new Label
			{
				IsVisible = false,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Style = onBoardingLabelStyle
			};
			lblLevel = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Style = onBoardingLabelStyle
			};
			lblProgram = new Label
			{
				Text = "",
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Style = onBoardingLabelStyle
			};
			lblWorkout = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Style = onBoardingLabelStyle
			};

			var changeProgramTap = new TapGestureRecognizer();
			changeProgramTap.Tapped += ChangeWorkoutClicked;
			var changeProgramStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Center
			};
			changeProgramStack.GestureRecognizers.Add(changeProgramTap);
			changeProgramStack.Children.Add(new Image
			{
				Source = "edit_plate_blue.png",
				HeightRequest = 50,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center
			});
			changeProgramStack.Children.Add(new Label
			{
				Text = "change program",
				HeightRequest = 50,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Style = onBoardingLabelStyle,
				TextColor = AppThemeConstants.BlueColor
			});

			var statsStack = new StackLayout();
			statsStack.Children.Add(GridChart);
			statsStack.Children.Add(LblProgress);
			statsStack.Children.Add(LblSetsProgress);
			statsStack.Children.Add(lblWorkoutsDone);
			statsStack.Children.Add(lblLiftedCount);
			statsStack.Children.Add(lblLevel);
			statsStack.Children.Add(lblProgram);
			statsStack.Children.Add(lblWorkout);
			statsStack.Children.Add(changeProgramStack);

			ChartStack = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
			ChartStack.Children.Add(new ScrollView { Content = statsStack });

			LblTimeFrame = new Label
			{
				Margin = new Thickness(20, 0),
				Style = boldLabelStyle
			};

			ExericsesPicker = new Picker
			{
				Margin = new Thickness(20, 0, 20, 0),
				Style = pickerStyle
			};
			DatePicker = new Picker
			{
				Margin = new Thickness(20, 0, 20, 0),
				Style = pickerStyle
			};
			PickerStack = new StackLayout { VerticalOptions = LayoutOptions.End };
			PickerStack.Children.Add(ExericsesPicker);
			PickerStack.Children.Add(DatePicker);

			var mainStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(20, 0, 20, 10)
			};
			mainStack.Children.Add(ChartStack);
			mainStack.Children.Add(LblTimeFrame);
			mainStack.Children.Add(PickerStack);

			Content = mainStack;
		}
		#endregion

		#region Bottom Menu
	
		/// <summary>
		/// change the program when tapped on change program
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		async void ChangeWorkoutClicked(object sender, EventArgs e)
		{
			UserVolumePerWorkoutType UserWorkoutTypeVolume;

			// Takes the first volume record whose program id matches the current program. When
			// there is no match the result is null, and the workout type number falls back to 1.
			UserWorkoutTypeVolume = Settings.UserData.UserProgramVolumes.Where(x => x.WorkoutProgramID == Settings.UserData.UserProgram.WorkoutProgramID).FirstOrDefault();
			int currentWorkoutTypeNumberInWeek = 0;

			currentWorkoutTypeNumberInWeek = UserWorkoutTypeVolume != null ? UserWorkoutTypeVolume.CurrentWorkoutTypeNumber : 1;

			var trainingOptionsPage = new TrainingOptionsPage(false, showAsPopup: true);

			var icon = Helper.GetCropedAndRoundedImageFileSource(Settings.UserData.Avatar);
			trainingOptionsPage.Appear();         

			trainingOptionsPage.EditTitleLabel.Text = TextConstants.WorkoutChangeHeaderLabelText;
			trainingOptionsPage.EditInformationLabel.Text ="("+ Settings.UserData.UserProgram.Workout.Name.ToUpper()+")";
			trainingOptionsPage.EditTitleLabel.Margin = 0;
			trainingOptionsPage.ThisIsMyWorkoutButton.Margin = 0;
			trainingOptionsPage.EditInformationLabel.TextColor = AppThemeConstants.BlueColor;
			trainingOptionsPage.ThisIsMyWorkoutButton.Text = "DONE";
			trainingOptionsPage.SelectedCategory = Settings.UserData.SelectedDomain;

			var completion = new TaskCompletionSource<bool>();
			var workoutChanged = false;
			// The sender is cast with 'as', so a sender that is not a Domain stores null as the
			// selected domain.
			trainingOptionsPage.DestinationSetCompleted += async (s, evt) =>
			{
				Domain selectedDomain = s as Domain;
				
				//saving data to settings 
				Settings.UserData.SelectedDomain = selectedDomain;
				
				trainingOptionsPage.RefreshSelectedCategory();

				var progressPage = new ProgressSliderPage(TextConstants.TransitionForwardNextWorkout, currentWorkoutTypeNumberInWeek, true );

				progressPage.CurrentCounter = currentWorkoutTypeNumberInWeek;
				
				// Both counter labels are filled before the progress page is pushed, so they
				// already show text when it appears.
				UpdateProgressCounters(trainingOptionsPage, progressPage);
				
				await trainingOptionsPage.PopupNavigation.PushAsync(progressPage);

				var workoutProgramCarouselPage = new WorkoutProgramCarouselPage(db: db, popupWorkoutReferencePage: true);

				workoutProgramCarouselPage.Appear();

				workoutProgramCarouselPage.ProgramInformationLabel.Text = "Choose Your Workout Program";

				// When the carousel starts to appear, the progress bar moves to half, the progress
				// popup is popped and the carousel becomes the main page.
				workoutProgramCarouselPage.PageAppearing += async (sc, evtt) =>
				{
					progressPage.SetProgress(0.50f);

					await trainingOptionsPage.PopupNavigation.PopAsync();

					await App.SetMainPage(workoutProgramCarouselPage);
				};

				// This flag lets repeated PageDidAppear events rebuild this page at most once.
				bool parameter = true;
				workoutProgramCarouselPage.PageDidAppear += async (ss, evtts) =>
				{

					progressPage.SetProgress(1.00f);

					await Task.Delay(500);
					Settings.UserData.IsSwitchingProgram = true;

					var success = await DataService.Instance.ChangeProgram(selectedDomain);

					// On failure, the loading indicator is hidden and this page is shown again
					// before the error popup. The switching flag is then cleared and the handler
					// returns without the rebuild below.
					if (!success)
					{
						UserDialogs.Instance.HideLoading();

						var alert = new SolmeVelPopup(
							"Oups!",
							"Sire, it seems like something went wrong with your command, please try again",
							firstButton: TextConstants.CancelText,
							popSecondPage: true);

						await App.SetMainPage(new MeCombinePage());

						await alert.Popup();

						// Leave the progress screen
						await trainingOptionsPage.Navigation.PopAsync();

						completion.TrySetResult(workoutChanged);
						Settings.UserData.IsSwitchingProgram = false;

						return;
					}
					else
					{
						// On success, custom exercise data is marked as updated and the plateau
						// cache is cleared before the page is rebuilt.
						workoutChanged = true;

						// Reset user properties
						Settings.UserData.HasUpdatedCustomExercise = true;

						ClearPlateauCache();
					}
					await Task.Delay(500);

					if (parameter == true)
					{
						await App.SetMainPage(new MeCombinePage());
						parameter = false;
						await trainingOptionsPage.PopupNavigation.PopAsync();
						
					}
				};
			};
				
			// Only the options page is shown here; the program change itself runs later, inside
			// the event handlers attached above.
			await App.SetMainPage(trainingOptionsPage);

			NavigateAfterCurrentPagePopToRoot = false;
		}



		#endregion

		#region Bottom Menu


		/// <summary>
		/// Update the counters (counter_next and progress_counter)
		/// </summary>
		/// <param name="counterNext">page whose next_title label shows the next workout type</param>
		/// <param name="countBruleResult">progress slider page whose NextLabel shows the remaining workouts</param>
		public void UpdateProgressCounters(TrainingOptionsPage counterNext, ProgressSliderPage countBruleResult)
		{
			// For example, workout type number 3 with count 1 gives next_title text for 3 and
			// NextLabel text for 2. With no record, the values 1 and 0 give 1 for both. A null
			// page argument is skipped.
			int currentWorkoutTypeNumberInWeek, currentWorkoutTypeCount;

			UserVolumePerWorkoutType userWorkoutTypeVolume;

			userWorkoutTypeVolume = Settings.UserData.UserProgramVolumes.Where(x => x.WorkoutProgramID == Settings.UserData.UserProgram.WorkoutProgramID).FirstOrDefault();
			
			if (userWorkoutTypeVolume != null)
			{
				currentWorkoutTypeNumberInWeek = userWorkoutTypeVolume.CurrentWorkoutTypeNumber;
				currentWorkoutTypeCount = userWorkoutTypeVolume.CurrentWorkoutTypeCount;
			}
			else
			{
				currentWorkoutTypeNumberInWeek = 1;
				currentWorkoutTypeCount = 0;
			}
			if (counterNext != null)
				counterNext.next_title.Text = TextConstants.GetWarUpNextLabelText(currentWorkoutTypeNumberInWeek);
			if (countBruleResult != null)
				countBruleResult.NextLabel.Text = TextConstants.GetWarUpNextLabelText(currentWorkoutTypeNumberInWeek - currentWorkoutTypeCount);
		}
		#endregion
	}
}

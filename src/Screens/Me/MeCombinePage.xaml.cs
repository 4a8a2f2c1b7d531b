/*
 * Part of a page class that shows charts and, in a separate section, workout logs. The constructor
 * wires unfocus handlers to both pickers and subscribes to language and workout-update messages.
 * RefreshLocalized rebuilds the title and the time-range map, then resets the date picker to a
 * single entry. OnBeforeShow clears both plot models and reloads the default chart, and reloads
 * the logs when that section is visible. Choosing exercise index 0 limits the date picker to the
 * last-three-workouts entry, while any other index refills it with time ranges and requests that
 * exercise's chart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using SolmeVel.Controls;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using SolmeVel.Screens.History;
using SolmeVel.Screens.Workouts;
using Acr.UserDialogs;
using SolmeVel;
using FFImageLoading;
using Newtonsoft.Json;
using Plugin.LatestVersion;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.Me
{
    public partial class MeCombinePage : SolmeVelPage
    {
        ObservableCollection<HistoryItem> historyModel = new ObservableCollection<HistoryItem>();
        /// <summary>
        /// Maps exercise picker labels to IDs; a selected label with no key throws, and the
        /// handlers catch that and show a connection alert.
        /// </summary>
        Dictionary<string, long> ExercisesLabelToID;
        /// <summary>
        /// Maps each time-range label to a span; the last-three-workouts entry holds a zero span
        /// and is added first, which ExericsesPicker_Unfocused relies on when it removes the first
        /// item.
        /// </summary>
        Dictionary<string, TimeSpan> DurationToDays;
        /// <summary>
        /// Read by _formatter: chart x values to date labels.
        /// </summary>
        Dictionary<double, string> IndexToDateLabel = new Dictionary<double, string>();
        Dictionary<double, string> IndexToDateLabel2 = new Dictionary<double, string>();

        SolmeVelWebApiSharedModel.GetUserWorkoutLogAverageResponse mainWorkoutLog;
        bool isHistoryLoaded = false;
        double chartWidth;
        public MeCombinePage()
        {
            InitializeComponent();
            ExericsesPicker.Unfocused += ExericsesPicker_Unfocused;
            DatePicker.Unfocused += DatePicker_Unfocused;
            // Read before the page is laid out, so this is the view's width at construction, not
            // its final width.
            chartWidth = plotView.Width;
            RefreshLocalized();
            // Rebuilding on a language change keeps the range keys equal to the current
            // AppResources strings that the pickers show.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
            RefreshLocalized();
            // A changed program or workout (sent where it was saved) shows here at once.
            MessagingCenter.Subscribe<UpdatedWorkoutMessage>(this, "UpdatedWorkoutMessage", (obj) => OnBeforeShow());



        }

        void RefreshLocalized()
        {
            // With no stored first name the title is "Me"; otherwise it is "{Welcome} {first
            // name}!", using Welcome for a new user and WelcomeBack otherwise.
            Title = LocalDBManager.Instance.GetDBSetting("firstname") == null ? "Me" : string.Format("{0} {1}!", App.IsNewUser ? AppResources.Welcome : AppResources.WelcomeBack, LocalDBManager.Instance.GetDBSetting("firstname")?.Value);
            // Rebuilt from scratch because the keys are localized; Add throws if two resources
            // share the same text.
            DurationToDays = new Dictionary<string, TimeSpan>();
            DurationToDays.Add(AppResources.Last3Workouts, new TimeSpan());
            // Spans are real calendar differences, e.g. from 31 March AddMonths(-1) lands on 28
            // February in a non-leap year, giving 31 days.
            DurationToDays.Add(AppResources.LastMonth, DateTime.Now - DateTime.Now.AddMonths(-1));
            DurationToDays.Add(AppResources.Last3Months, DateTime.Now - DateTime.Now.AddMonths(-3));
            DurationToDays.Add(AppResources.Last6Months, DateTime.Now - DateTime.Now.AddMonths(-6));
            DurationToDays.Add(AppResources.LastYear, DateTime.Now - DateTime.Now.AddYears(-1));
            DurationToDays.Add(AppResources.AllTime, DateTime.Now - DateTime.Now.AddYears(-100));

            // Resets to the one choice that matches the default chart shown for exercise index 0.
            DatePicker.Items.Clear();
            DatePicker.Items.Add(AppResources.Last3Workouts);

            DatePicker.SelectedIndex = 0;
            LblTimeFrame.Text = "Show charts for:";
        }
        public override void OnBeforeShow()
        {
            base.OnBeforeShow();
            // Clearing both models first keeps an old chart from staying on screen while new data
            // loads.
            plotView.Model = null;
            plotViewVolume.Model = null;
            try
            {
                LoadDefaultChartOfflineAvailable();
                // Marks the history stale so a later switch to the logs view fetches it again.
                isHistoryLoaded = false;
                // Shown again with Logs selected, the logs are loaded again at once.
                if (LogsStack.IsVisible)
                    LoadHistory();
            }
            catch (Exception ex)
            {

            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Without a stored email, the screen-name call and the web popup are both skipped.
            if (LocalDBManager.Instance.GetDBSetting("email") == null)
                return;

            DependencyService.Get<IFirebase>().SetScreenName("me_page");

            // The flag is set before the dialog opens, so the popup shows once even if it is
            // cancelled.
            if (!Config.ViewWebHistoryPopup)
            {
                Config.ViewWebHistoryPopup = true;
                var config = new ConfirmConfig
                {
                    Title = AppResources.ViewOnTheWeb,
                    Message = AppResources.ViewAnalyzeAndDownloadData,
                    OkText = AppResources.OpenWebApp,
                    CancelText = AppResources.Cancel,
                    OnAction = async (ok) =>
                    {
                        if (ok)
                        {
                            Device.OpenUri(new Uri("https://webapp.example"));
                        }
                    }
                };
                UserDialogs.Instance.Confirm(config);
                RefreshLocalized();

            }
        }
        protected void FirsttimeExercisePopup_OnTextChanged(PromptTextChangedArgs obj)
        {
            // Commas become dots before the test, so "12,5" passes with up to five decimals. A
            // failing non-empty value loses its last character and is re-parsed, e.g. "12.5a"
            // becomes 12.5. An unparsable rest becomes "0". Empty input fails the pattern but is
            // left as is.
            if (!Regex.IsMatch(obj.Value.Replace(",", "."), @"^\d+(?:[\.,]\d{0,5})?$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)) && !string.IsNullOrEmpty(obj.Value))
            {
                obj.Value = obj.Value.Substring(0, obj.Value.Length - 1);
                double tmp;
                double.TryParse(obj.Value, out tmp);
                obj.Value = tmp.ToString();
            }

        }
        protected void ExerciseRepsPopup_OnTextChanged(PromptTextChangedArgs obj)
        {
            // Only whole numbers pass; "12a" becomes "12", and "a" is trimmed to "", fails
            // TryParse and becomes "0".
            if (!Regex.IsMatch(obj.Value, @"^\d+(?:)?$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)) && !string.IsNullOrEmpty(obj.Value))
            {
                obj.Value = obj.Value.Substring(0, obj.Value.Length - 1);
                double tmp;
                double.TryParse(obj.Value, out tmp);
                obj.Value = tmp.ToString();
            }

        }

        void OnCancelClicked(object sender, EventArgs e)
        {
            // The button's parent holds four or three children; cancel hides the leading children
            // and shows the last one again.
            var sl = (StackLayout)((Button)sender).Parent;
            if (sl.Children.Count == 4)
            {
                sl.Children[0].IsVisible = false;
                sl.Children[1].IsVisible = false;
                sl.Children[2].IsVisible = false;
                sl.Children[3].IsVisible = true;
            }
            else
            {
                sl.Children[0].IsVisible = false;
                sl.Children[1].IsVisible = false;
                sl.Children[2].IsVisible = true;
            }
        }

        void OnContextMenuClicked(object sender, EventArgs e)
        {
            // Reverses OnCancelClicked: it shows the leading children and hides the last one.
            var sl = (StackLayout)((Button)sender).Parent;
            if (sl.Children.Count == 4)
            {

                sl.Children[0].IsVisible = true;
                sl.Children[1].IsVisible = true;
                sl.Children[2].IsVisible = true;
                sl.Children[3].IsVisible = false;
            }
            else
            {
                sl.Children[0].IsVisible = true;
                sl.Children[1].IsVisible = true;
                sl.Children[2].IsVisible = false;
            }
        }

        async void ChangeWorkoutClicked(object sender, EventArgs e)
        {
            await PagesFactory.PushAsync<ChooseSolmeVelOrCustomPage>(false);
        }



        private async void DatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {


                // Index 0 takes the default chart path, so no range lookup happens.
                if (ExericsesPicker.SelectedIndex == 0)
                {
                    LoadDefaultChartOfflineAvailable();
                    return;
                }


                var el = ExericsesPicker.Items[ExericsesPicker.SelectedIndex];
                var selectedExerciseID = ExercisesLabelToID[el];
                // The range label is the key into DurationToDays. A missing key throws and is
                // reported below as a connection problem.
                GetChart(selectedExerciseID, DurationToDays[DatePicker.Items[DatePicker.SelectedIndex]]);



            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.Error);
            }
        }
        private async void ExericsesPicker_Unfocused(object sender, EventArgs e)
        {
            try
            {

                if (ExericsesPicker.SelectedIndex == 0)
                {
                    DatePicker.Items.Clear();
                    DatePicker.Items.Add(AppResources.Last3Workouts);
                    DatePicker.SelectedIndex = 0;

                    LoadDefaultChartOfflineAvailable();
                    return;
                }
                // The old index is kept so the chosen range survives the rebuild.
                var i = DatePicker.SelectedIndex;
                DatePicker.Items.Clear();
                foreach (var range in DurationToDays)
                {
                    DatePicker.Items.Add(range.Key);
                }
                // With the zero-span entry removed, the list matches the one built last time, so
                // the saved index picks the same range. Coming from the one-item list, index 0 now
                // selects the month range.
                DatePicker.Items.RemoveAt(0);
                DatePicker.SelectedIndex = i;

                var el = ExericsesPicker.Items[ExericsesPicker.SelectedIndex];
                var selectedExerciseID = ExercisesLabelToID[el];
                // The chart request uses the rebuilt item at the saved index. If that index is
                // past the end of the new list, the exception goes to the catch below.
                GetChart(selectedExerciseID, DurationToDays[DatePicker.Items[DatePicker.SelectedIndex]]);




            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
            }
        }

        string _formatter(double d)
        {
            // X values with no recorded date get an empty label, so axis ticks between data points
            // stay blank.
            if (!IndexToDateLabel.ContainsKey(d))
                return "";
            return IndexToDateLabel[d];
        }
    }
}

/*
 * Shows the result screen after an exercise: it estimates today's one-rep max from the logged
 * sets, charts it against earlier sessions and picks a message by comparing today's estimate with
 * the previous one. OnBeforeShow does the work each time the page is shown. It resets the labels
 * and takes the 1RM history either from CurrentLog's cache (swapping one entry for today's
 * estimate) or from the server. It then draws an OxyPlot line chart and sorts the change into a
 * drop, no change, a slight drop or a new record. A record fills strFacebook, which shows the
 * share panel and supplies the text that ShareWithFBButton_Clicked posts.
 * NextExerciseButton_Clicked stops the demo button's pulse, saves the workout date and navigates
 * according to the page that led here.
 */
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using SolmeVel.Screens.User.OnBoarding;
using SolmeVelWebApiSharedModel;
using FFImageLoading;
using FFImageLoading.Transformations;
using Plugin.Toast;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SolmeVel.Dependencies;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;



namespace SolmeVel.Screens.Exercises
{

    public partial class EndExercisePage : SolmeVelPage
    {
        /// <summary>
        /// 1RM history for the current exercise, read as newest first: index 0 is today's estimate
        /// and index 1 the previous session in the result labels. When it comes from CurrentLog's
        /// cache it is the same list object stored in the dictionary, so the Remove and Insert in
        /// OnBeforeShow change the cached entry as well.
        /// </summary>
        private List<OneRMModel> _lastWorkoutLog = new List<OneRMModel>();
        /// <summary>
        /// Share text for a new record. It stays empty in every other case, and that emptiness is
        /// what keeps the share panel hidden.
        /// </summary>
        private string strFacebook = "";
        public EndExercisePage()
        {
            InitializeComponent();
            LearnMoreButton.Clicked += (sender, e) =>
            {
                Device.OpenUri(new Uri("http://solmevelapp.example/news/deload/"));
            };


            RefreshLocalized();
            NextExerciseButton.Clicked += NextExerciseButton_Clicked;
            ShareWithFBButton.Clicked += ShareWithFBButton_Clicked;

            // Language changes re-run RefreshLocalized for as long as the subscription on this
            // page instance lasts.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", obj =>
            {
                RefreshLocalized();
            });
        }



        /// <summary>
        /// Estimate grows by 3.33% of the weight per rep: 100 kg × 10 reps gives 0.333 × 100 + 100
        /// = 133.3 kg. Zero reps return the weight itself.
        /// </summary>
        public decimal ComputeOneRM(decimal weight,int reps)
        {
            return (decimal)(0.0333 * reps) * weight + weight;
        }


        /// <summary>
        /// Sets only the two button texts. On the demo path this replaces the "Finish workout" text
        /// that OnBeforeShow set with the localized next-exercise text.
        /// </summary>
        void RefreshLocalized()
        {
            LearnMoreButton.Text = AppResources.LearnMoreAboutDeloads;
            NextExerciseButton.Text = AppResources.NextExercise;
        }

        /// <summary>
        /// While true, animate starts another pulse cycle each time one ends. OnBeforeShow sets it
        /// for demo runs and the next-exercise tap clears it.
        /// </summary>
        bool ShouldAnimate = false;
        private async void NextExerciseButton_Clicked(object sender, EventArgs e)
        {
            // Clearing the flag first lets the pulse loop end after its current cycle.
            ShouldAnimate = false;

            // Demo runs leave the stored workout date alone. Other runs stamp it in UTC and
            // persist it through SaveContexts.
            if (!CurrentLog.Instance.EndExerciseActivityPage.FullName.Contains("DemoWorkoutPage"))
            {
                var ctx = ((App)App.Current).UserWorkoutContexts.workouts;
                ((App)App.Current).UserWorkoutContexts.workouts.LastWorkoutDate = DateTime.UtcNow;
                ((App)App.Current).UserWorkoutContexts.SaveContexts();


            }
            CurrentLog.Instance.IsFromEndExercise = false;
                    // The destination is the first branch whose substring appears in the FullName
                    // of EndExerciseActivityPage, so the order of the checks matters. Three of the
                    // names lead to AllExercisePage, and all pushes here are made without
                    // animation.
                    if (CurrentLog.Instance.EndExerciseActivityPage.FullName.Contains("ChooseYourSolmeVelExercisePage"))
                    {
                        await PagesFactory.PushAsync<ChooseYourSolmeVelExercisePage>(false);
                    }
                    else if (CurrentLog.Instance.EndExerciseActivityPage.FullName.Contains("ChooseYourCustomExercisePage"))
                    {
                        await PagesFactory.PushAsync<ChooseYourCustomExercisePage>(false);
                    }
                    else if (CurrentLog.Instance.EndExerciseActivityPage.FullName.Contains("AllExercisePage"))
                    {
                        await PagesFactory.PushAsync<AllExercisePage>(false);
                    }
                    else if (CurrentLog.Instance.EndExerciseActivityPage.FullName.Contains("AllExercisesView"))
                    {
                        await PagesFactory.PushAsync<AllExercisePage>(false);
                    }
                    else if (CurrentLog.Instance.EndExerciseActivityPage.FullName.Contains("CyravioSingleExercisePage"))
                    {
                        await PagesFactory.PushAsync<AllExercisePage>(false);
                    }
                    else if (CurrentLog.Instance.EndExerciseActivityPage.FullName.Contains("DemoWorkoutPage"))
                    {
                // Marks demo step 1 as done. If step 2 is already set, the stack is cleared to the
                // root and BoardingBotPage is pushed with animation; otherwise the page only
                // returns to the root.
                CurrentLog.Instance.IsDemoRunningStep1 = true;
                        if (CurrentLog.Instance.IsDemoRunningStep2 == false)
                        {
                            await PagesFactory.PopToRootAsync(false);
                        }
                        else if (CurrentLog.Instance.IsDemoRunningStep2 == true)
                        {
                            await PagesFactory.PopToRootAsync(false);
                            await PagesFactory.PushAsync<BoardingBotPage>(true);
                        }

                    }
                    else
                    {
                        // This is the only path that leaves IsFromEndExercise true, since it was
                        // cleared above for every other destination, before popping back one page.
                        CurrentLog.Instance.IsFromEndExercise = true;

                        PagesFactory.PopAsync(false);


                    }
                
            
        }

        public override async void OnBeforeShow()
        {
            base.OnBeforeShow();
            // Reports this screen's name to the analytics service each time it is shown.
            DependencyService.Get<IFirebase>().SetScreenName("end_exercise_page");
            IconResultImage.Source = "green.png";

            // Every result label starts visible. The branches further down hide the ones their
            // message does not use.
            lblResult1.IsVisible = true;
            lblResult2.IsVisible = true;
            lblResult21.IsVisible = true;
            lblResult3.IsVisible = true;
            lblResult4.IsVisible = true;
            lblResult6.IsVisible = true;
            // Cleared first so the chart, results and share of an earlier exercise are not shown
            // while the new ones load, or if building them fails.
            plotView.Model = null;
            lblResult1.Text = lblResult2.Text = lblResult21.Text = lblResult3.Text = lblResult4.Text = lblResult6.Text = "";
            FbShare.IsVisible = false;
            Title = CurrentLog.Instance.ExerciseLog.Exercice.Label;
            // Demo runs get a literal "Finish workout" caption and a pulsing button in place of
            // the localized next-exercise text.
            if (CurrentLog.Instance.EndExerciseActivityPage.FullName.Contains("DemoWorkoutPage"))
            {
                NextExerciseButton.Text = "Finish workout";
                ShouldAnimate = true;
                animate(NextExerciseButton);

            }
            else
            {
                NextExerciseButton.Text = AppResources.NextExercise;

            }

            try
            {




                // The cache is used only when it holds an entry for this exercise and sets were
                // logged this session; otherwise the history comes from the server.
                if (CurrentLog.Instance.Exercise1RM.ContainsKey(CurrentLog.Instance.ExerciseLog.Exercice.Id) && CurrentLog.Instance.LastSerieModelList != null && CurrentLog.Instance.LastSerieModelList.Count > 0)
                {
                    _lastWorkoutLog = CurrentLog.Instance.Exercise1RM[CurrentLog.Instance.ExerciseLog.Exercice.Id];


                    if (_lastWorkoutLog != null)
                    {




                        List<decimal> o1rmlist = new List<decimal>();

                        foreach (var serie in CurrentLog.Instance.LastSerieModelList)
                        {
                            o1rmlist.Add(ComputeOneRM(serie.Weight.Kg, serie.Reps));
                        }
                        // Drops the last entry and puts today's at the front, so the list keeps
                        // its length. Today's value is the best set's estimate: sets of 100 kg × 5
                        // (116.65) and 105 kg × 3 (115.49) give 116.65. An empty cached list makes
                        // Last() throw, which ends in the connection alert.
                        _lastWorkoutLog.Remove(_lastWorkoutLog.Last());
                        _lastWorkoutLog.Insert(0, new OneRMModel { ExerciseId = CurrentLog.Instance.ExerciseLog.Exercice.Id, OneRMDate = DateTime.Now, OneRM = new MultiUnityWeight(o1rmlist.Max(), "kg", true), LastLogDate = DateTime.Now });
                    }

                }
                else
                {
                    // The server request sends the stored email and mass unit, and the returned
                    // list becomes the history unchanged.
                    var reslt = await SolmeVelRestClient.Instance.GetOneRMForExercise(new GetOneRMforExerciseModel { Username = LocalDBManager.Instance.GetDBSetting("email").Value, Massunit = LocalDBManager.Instance.GetDBSetting("massunit").Value, ExerciseId = CurrentLog.Instance.ExerciseLog.Exercice.Id });
                    _lastWorkoutLog = reslt;
                }

                var plotModel = new PlotModel
                {
                    Title = AppResources.MAXSTRENGTHESTIMATELAST3WORKOUTS,
                    Background = OxyColors.Transparent,
                    PlotAreaBackground = OxyColors.Transparent,
                    TitleColor = OxyColor.Parse("#23253A"),
                    TitleFontSize = 13,
                    TitleFontWeight = 700,
                    PlotAreaBorderColor = OxyColor.Parse("#23253A"),
                };

                double min;
                double max;
                var massunit = LocalDBManager.Instance.GetDBSetting("massunit").Value;
                // The chart uses kilograms unless the setting is exactly "lb".
                if (massunit == null || massunit == "kg" || massunit != "lb")
                {
                    // Bounds are rounded out to multiples of 10, and the axis then adds 5 on each
                    // side. Estimates of 97.3 and 133.3 give 90 and 140, so the axis runs from 85
                    // to 145. An empty history throws here and goes to the outer catch.
                    min = (double)(Math.Floor(_lastWorkoutLog.Min(o => o.OneRM.Kg) / 10) * 10);
                    max = (double)(Math.Ceiling(_lastWorkoutLog.Max(o => o.OneRM.Kg) / 10) * 10);
                }
                else
                {
                    min = (double)(Math.Floor(_lastWorkoutLog.Min(o => o.OneRM.Lb) / 10) * 10);
                    max = (double)(Math.Ceiling(_lastWorkoutLog.Max(o => o.OneRM.Lb) / 10) * 10);
                }
                var axisY = new LinearAxis()
                {
                    Position = AxisPosition.Left,
                    Minimum = min - 5,
                    Maximum = max + 5,
                    AxislineColor = OxyColor.Parse("#23253A"),
                    ExtraGridlineColor = OxyColor.Parse("#23253A"),
                    MajorGridlineColor = OxyColor.Parse("#23253A"),
                    MinorGridlineColor = OxyColor.Parse("#23253A"),
                    TextColor = OxyColor.Parse("#23253A"),
                    TicklineColor = OxyColor.Parse("#23253A"),
                    TitleColor = OxyColor.Parse("#23253A")
                };
                // create your axis as usual

                var axisX = new DateTimeAxis()
                {
                    Position = AxisPosition.Bottom,
                    AxislineColor = OxyColor.Parse("#23253A"),
                    ExtraGridlineColor = OxyColor.Parse("#23253A"),
                    MajorGridlineColor = OxyColor.Parse("#23253A"),
                    MinorGridlineColor = OxyColor.Parse("#23253A"),
                    TextColor = OxyColor.Parse("#23253A"),
                    TicklineColor = OxyColor.Parse("#23253A"),
                    TitleColor = OxyColor.Parse("#23253A"),
                    MinimumPadding = 5,
                    IsPanEnabled = false,
                    IsZoomEnabled = false,
                    Minimum = DateTimeAxis.ToDouble(_lastWorkoutLog.Min(l => l.OneRMDate).AddDays(-1)),
                    Maximum = DateTimeAxis.ToDouble(_lastWorkoutLog.Max(l => l.OneRMDate).AddDays(1))
                };

                // The date axis above runs from one day before the oldest entry to one day after
                // the newest, so the end markers sit off the border. Panning and zooming are off
                // on both axes, so the view stays fixed.
                axisY.IsPanEnabled = false;
                axisY.IsZoomEnabled = false;

                // add your axis to the plot model
                plotModel.Axes.Add(axisY);
                plotModel.Axes.Add(axisX);

                // Be sure to add the data series to the model after the axes for better performance.

                var lineseries = new OxyPlot.Series.LineSeries
                {

                    Color = OxyColor.Parse("#38418C"),
                    MarkerType = MarkerType.Circle,
                    MarkerSize = 6,
                    MarkerStroke = OxyColor.Parse("#38418C"),
                    MarkerFill = OxyColor.Parse("#38418C"),
                    MarkerStrokeThickness = 1,
                    FontSize = 15,
                    LabelFormatString = "{1:0}",
                    TextColor = OxyColor.Parse("#38418C"),
                };
                int count = 1;

                // Points are added in date order so the line joins sessions chronologically. The
                // "{1:0}" label format prints each estimate, rounded to a whole number, beside its
                // marker.
                foreach (OneRMModel line in _lastWorkoutLog.OrderBy(w => w.OneRMDate))
                {
                    massunit = LocalDBManager.Instance.GetDBSetting("massunit").Value;
                    if (massunit == null || massunit == "kg" || massunit != "lb")
                    {
                        lineseries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(line.OneRMDate), Convert.ToDouble(line.OneRM.Kg)));

                    }
                    else
                    {
                        lineseries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(line.OneRMDate), Convert.ToDouble(line.OneRM.Lb)));

                    }



                    count++;
                }


                plotModel.Series.Add(lineseries);
                // Assigning the finished model is what makes the plot view draw the chart.
                plotView.Model = plotModel;

                var minDate = _lastWorkoutLog.Min(p => p.OneRMDate);
                var maxDate = _lastWorkoutLog.Max(p => p.OneRMDate);

                // max1RM is the first entry with the newest date and min1RM the first with the
                // oldest. Together with lastMax1RM they drive the classification below.
                var max1RM = _lastWorkoutLog.First(p => p.OneRMDate == maxDate);
                // The previous session is the newest entry before today's. After a first session
                // there is none: today's result shows alone (the rest is hidden), compared with
                // itself.
                var lastMax1RM = _lastWorkoutLog.Where(p => p.OneRMDate < maxDate).OrderByDescending(p => p.OneRMDate).FirstOrDefault();
                lblResult2.IsVisible = lblResult3.IsVisible = lblResult4.IsVisible = lastMax1RM != null;
                lastMax1RM = lastMax1RM ?? max1RM;
                var min1RM = _lastWorkoutLog.Where(p => p.OneRMDate == minDate).First();
               
                // The compared values use kilograms only when the setting is exactly "kg" and
                // pounds for anything else.
                var max1rmresult = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? max1RM.OneRM.Kg : max1RM.OneRM.Lb;
                var previousmax1rmresult = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? lastMax1RM.OneRM.Kg : lastMax1RM.OneRM.Lb;
                var minmax1rmresult = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? min1RM.OneRM.Kg : min1RM.OneRM.Lb;

                // Failures in this block leave the remaining labels blank but let the
                // classification carry on. With a single entry, ElementAt(1) throws, but those
                // labels are already hidden; a zero previous estimate makes the percentage
                // division throw.
                try
                {
                    lblResult1.Text = String.Format("{0} {1}!", AppResources.Congratulations, LocalDBManager.Instance.GetDBSetting("firstname").Value);
                    lblResult2.Text = AppResources.YourStrengthHasGoneUp;
                    // A new record means today beats both the previous session and the oldest
                    // one charted.
                    if (max1rmresult > previousmax1rmresult && max1rmresult > minmax1rmresult)
                    {
                        lblResult2.Text = AppResources.YourStrengthHasGoneUpAndYouHaveSetaNewRecord;
                    }
                    // Today's and the previous values are read by position, 0 and 1, not by date,
                    // and "f" prints them with two decimals.
                    lblResult21.Text = String.Format("{0} {1:f} {2}", AppResources.TodaysMaxEstimate,
                        LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? _lastWorkoutLog.ElementAt(0).OneRM.Kg : _lastWorkoutLog.ElementAt(0).OneRM.Lb,
                        LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs" ).ReplaceWithDot();
                    lblResult3.Text = String.Format("{0} {1:f} {2}", AppResources.PreviousMaxEstimate,
                        LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? _lastWorkoutLog.ElementAt(1).OneRM.Kg : _lastWorkoutLog.ElementAt(1).OneRM.Lb,
                        LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs" ).ReplaceWithDot();
                    // 110 today against 100 previously gives a difference of 10.00 and a ratio of
                    // 0.1, which the "p" format prints as ten percent.
                    lblResult4.Text = String.Format("{0}: {1:f} {2} ({3:p})", AppResources.Progress, max1rmresult - previousmax1rmresult, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs" ,
                        (max1rmresult - previousmax1rmresult) / previousmax1rmresult).ReplaceWithDot();
                }
                catch (Exception)
                {
                }

                // Reset before classifying, so only the record branch can leave share text behind.
                strFacebook = "";

                // A drop counts only when today is both under 98% of the previous estimate and
                // more than 2 units lower, that is, under the smaller of the two limits. Previous
                // 100 gives 98 and 98; previous 200 gives 196 and 198, so today must be under 196;
                // previous 50 gives 49 and 48, so today must be under 48.
                if (max1rmresult < previousmax1rmresult * (decimal)0.98 && max1rmresult < previousmax1rmresult - 2) //arrondi à 2kgs près
                {
                    // The recommendation lookup throws for an exercise without an entry, sending
                    // control to the outer catch. The same lookup happens again below.
                    if (CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsLightSession)
                    {
                        lblResult1.Text = String.Format("{0} {1}!", AppResources.WellDone, LocalDBManager.Instance.GetDBSetting("firstname").Value);
                        lblResult2.Text = "Your light session went as planned";
                        lblResult6.Text = String.Format("{0} {1}", "Your weights will go up next time you", CurrentLog.Instance.ExerciseLog.Exercice.Label);
                        LearnMoreButton.IsVisible = true;
                        IconResultImage.Source = "orange2.png";
                    }
                    else if (LocalDBManager.Instance.GetDBSetting("RecoDeload").Value == "false")
                    {

                        // The deload-off setting, stored as the text "false", turns the drop into
                        // a warning and says that the next weights will be lowered.
                        lblResult1.Text = String.Format("{0} {1}!", AppResources.Attention, LocalDBManager.Instance.GetDBSetting("firstname").Value);
                        lblResult2.Text = AppResources.YourStrengthHasGoneDown;

                        lblResult6.Text = String.Format("{0} {1}", AppResources.IWillLowerYourWeightsToHelpYouRecoverTheNextTimeYou, CurrentLog.Instance.ExerciseLog.Exercice.Label);
                        LearnMoreButton.IsVisible = true;
                        IconResultImage.Source = "orange2.png";
                    }
                    else
                    {


                        // Any other RecoDeload value reports a finished deload. The icon stays
                        // green from the reset at the top, and the explanation label is hidden.
                        lblResult1.Text = String.Format(AppResources.DeloadSuccessful);
                        lblResult2.Text = AppResources.IHaveLowedYourWeightsToHelpYouRecoverInTheShortTermAndProgressLongTerm;
                        lblResult6.IsVisible = false;
                        LearnMoreButton.IsVisible = true;
                    }
                    // An easy recommendation replaces the greeting and message of whichever drop
                    // case ran.
                    if (CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsEasy)
                    {
                        lblResult1.Text = AppResources.WellDone+" "+LocalDBManager.Instance.GetDBSetting("firstname").Value;
                        lblResult2.Text = AppResources.IMadeThisExericseEasyToHelpYouRecoverTheNextTimeYouTrain;
                    }
                }
                else if (max1rmresult == previousmax1rmresult)
                {
                    // Also reached after a first session, because the previous estimate then falls
                    // back to today's.
                    IconResultImage.Source = "green.png";
                    lblResult1.Text = String.Format("{0} {1}", AppResources.WellDone, LocalDBManager.Instance.GetDBSetting("firstname").Value);
                    lblResult2.Text = "Your strength has not changed, but your volume is going in the right direction. This is good.";
                    lblResult6.IsVisible = false;
                    LearnMoreButton.IsVisible = false;
                }
                else if ((max1rmresult >= previousmax1rmresult * (decimal)0.98 && max1rmresult <= previousmax1rmresult) || (max1rmresult < previousmax1rmresult * (decimal)0.98 && max1rmresult >= previousmax1rmresult - 2))
                {
                    // This condition catches every remaining decrease: drops of at most 2%, and
                    // larger drops that are still within 2 units.
                    IconResultImage.Source = "green.png";
                    lblResult1.Text = String.Format("{0} {1}", AppResources.WellDone, LocalDBManager.Instance.GetDBSetting("firstname").Value);
                    lblResult2.Text = "Your strength has decreased slightly, but your volume is going in the right direction. Overall, this is progress.";
                    lblResult6.IsVisible = false;
                    LearnMoreButton.IsVisible = false;
                }
                else
                {
                    // Reached only when today's estimate is higher than the previous one.
                    IconResultImage.Source = "green.png";
                    try
                    {
                        // Keeps one record counter per calendar day under a key built from today's
                        // date. The first record stores 1 and later ones add one. Parse or storage
                        // errors are swallowed so they do not block the message.
                        if (LocalDBManager.Instance.GetDBSetting(String.Format("Record{0}", DateTime.Now.Date)) == null)
                        {
                            LocalDBManager.Instance.SetDBSetting(String.Format("Record{0}", DateTime.Now.Date), "1");
                        }
                        else
                        {
                            var rec = int.Parse(LocalDBManager.Instance.GetDBSetting(String.Format("Record{0}", DateTime.Now.Date)).Value);
                            rec++;
                            LocalDBManager.Instance.SetDBSetting(String.Format("Record{0}", DateTime.Now.Date), String.Format("{0}",rec));
                        }
                        
                    }
                    catch (Exception)
                    {

                        
                    }
                    // The share text takes today's estimate (index 0) with its unit and ends with
                    // an invitation phrase that expects the shared link to follow.
                    strFacebook = String.Format("{0} {1} {2} {3:f} {4}{5}", "I just smashed a new record!", CurrentLog.Instance.ExerciseLog.Exercice.Label, "is now", LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? _lastWorkoutLog.ElementAt(0).OneRM.Kg : _lastWorkoutLog.ElementAt(0).OneRM.Lb, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", ". I train using SolmeVel. Get your invitation at:");
                    lblResult1.IsVisible = true;
                    lblResult2.IsVisible = true;
                    lblResult6.IsVisible = false;
                    LearnMoreButton.IsVisible = false;
                }
                // The share panel appears only when the record branch has filled strFacebook.
                if (strFacebook == "")
                {
                    FbShare.IsVisible = false;
                }
                else
                {
                    FbShare.IsVisible = true;
                }
                // Applied after every branch, so an easy recommendation always ends with the
                // easy-session message, whatever the change in strength.
                if (CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsEasy)
                {
                    lblResult1.Text = AppResources.WellDone + " " + LocalDBManager.Instance.GetDBSetting("firstname").Value;
                    lblResult2.Text = AppResources.IMadeThisExericseEasyToHelpYouRecoverTheNextTimeYouTrain;
                }
            }
            catch (Exception)
            {
                // Every failure in the block, whether network, empty history or missing
                // recommendation, ends in this one connection alert. Labels and the chart keep
                // whatever was set before the failure.
                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.Error);
            }
        }



        /// <summary>
        /// The tip dialog appears at most once per app run, through the App.IsWelcomePopup5 flag,
        /// and never again once the user accepts it.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (!Config.ShowWelcomePopUp5)
            {
                if (App.IsWelcomePopup5)
                {
                    return;
                }
             
                    App.IsWelcomePopup5 = true;
                    ConfirmConfig ShowWelcomePopUp5 = new ConfirmConfig()
                    {
                        Message = "See your progress on the chart, when you break new records, and how much you're improving.",
                        Title = "Nice work!",
                        OkText = AppResources.GotIt,
                        CancelText = AppResources.RemindMe,
                        OnAction = async (ok) =>
                        {
                            // Accepting stores true, which skips the dialog from then on; choosing
                            // remind-me keeps it false so a later run shows it again.
                            if (ok)
                            {
                                Config.ShowWelcomePopUp5 = true;
                            }
                            else
                            {
                                Config.ShowWelcomePopUp5 = false;
                              
                            }
                        }
                    };
                    await Task.Delay(100);
                    UserDialogs.Instance.Confirm(ShowWelcomePopUp5);
               
            }
        }


        private async void ShareWithFBButton_Clicked(object sender, EventArgs e)
        {
            IFacebookManager _manager = DependencyService.Get<IFacebookManager>();
            // The ?. yields null when the setting is missing, and concatenating null adds nothing,
            // so the link then ends with an empty content value.
            string firstname = LocalDBManager.Instance.GetDBSetting("firstname")?.Value;
            // Android needs a successful login through the Facebook manager before sharing. A null
            // login result shows an alert and stops without sharing or logging.
            if (Device.RuntimePlatform.Equals("Android"))
            {
                if (await _manager.Login() == null)
                {
                    UserDialogs.Instance.Alert(new AlertConfig()
                    {
                        Message = AppResources.AnErrorOccursWhenSigningIn,
                        Title = AppResources.UnableToLogIn
                    });

                    return;
                }
                // On Android the share event is logged before sharing; on other platforms it is
                // logged after, inside the main-thread callback.
                DependencyService.Get<IFirebase>().LogEvent("fb_newrecord_share", "yes");
                _manager.ShareText(strFacebook,
                    "https://solmevel.example/discount/?utm_source=app&utm_medium=share&utm_campaign=newrecord&utm_content=" + firstname);
            }
            else
            {
                // Other platforms skip the login step and share at once on the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {

                    _manager.ShareText(strFacebook,
                        "https://solmevel.example/discount/?utm_source=app&utm_medium=share&utm_campaign=newrecord&utm_content=" + firstname);

                    DependencyService.Get<IFirebase>().LogEvent("fb_newrecord_share", "yes");
                });


            }
        }

        /// <summary>
        /// One pulse scales the button from 1 to 0.8 during the first half and back to 1 during the
        /// second, over 2000 ms. Exceptions are swallowed so the page keeps working without the
        /// animation.
        /// </summary>
        private async void animate(Button grid)
        {
            try
            {
                // No animation runs on Android while battery saver is on, so no loop starts there.
                if (Battery.EnergySaverStatus == EnergySaverStatus.On && Device.RuntimePlatform.Equals("Android"))
                {
                    return;
                }
                var growAnimation = new Animation();
                growAnimation.Add(0, 0.5, new Animation((v) => grid.Scale = v, 1, 0.8));
                growAnimation.Add(0.5, 1, new Animation((v) => grid.Scale = v, 0.8, 1));

                growAnimation.Commit(grid, "animation", length: 2000, finished: (value, cancelled) =>
                {
                    // The scale is forced back to 1 in case the cycle was cancelled midway. A new
                    // cycle starts only while ShouldAnimate is still true.
                    grid.Scale = 1;
                    if (ShouldAnimate)
                    {
                        animate(grid);
                    }

                });

            }
            catch (Exception)
            {

            }
        }
    }
}

/*
 * Shows one exercise's estimated max-strength history as a line chart and, below it, today's
 * recommended warm-up sets, work sets and rest-pause sets, and starts the set-logging page.
 * OnBeforeShow does the work in two steps: it first fetches the one-RM history and builds the
 * chart, and it keeps the newest entry's last-log date. It then uses that date to offer a light
 * session or an extra set, and gets a recommendation from a 24-hour local cache or from the
 * server. The recommendation is stored in CurrentLog.Instance.RecommendationsByExercise. The
 * button handlers read it from there, so OnBeforeShow must have filled it before a set can be
 * started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Acr.UserDialogs;
using SolmeVelWebApiSharedModel;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using SolmeVel.Resx;
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;

namespace SolmeVel.Screens.Exercises
{
    public partial class ExerciseChartPage : SolmeVelPage
	{
        /// <summary>
        /// One-RM entries from the latest successful fetch, used by the chart and by _formatter. If
        /// the fetch throws, the previous page visit's list stays in place.
        /// </summary>
        List<OneRMModel> _lastWorkoutLog = new List<OneRMModel>();

        /// <summary>
        /// Button labels are set once at construction and again whenever a LanguageChangeMessage
        /// with the "LocalizeUpdated" key arrives, so a language switch updates the page without
        /// rebuilding it.
        /// </summary>
        public ExerciseChartPage()
        {
			InitializeComponent();
            RefreshLocalized();

            // Subscribe to message to detect if language has been changed
            // If so, refresh all labels
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                // Refresh labels
                RefreshLocalized();
            });

        }

        /// <summary>
        /// Only the two button captions are localized here; the other texts are set in OnBeforeShow
        /// each time the page is shown.
        /// </summary>
        private void RefreshLocalized()
        {
            ChallengeButton.Text = AppResources.GiveMeAChallenge;
            BeginButton.Text = AppResources.BeginExercise;
        }

        /// <summary>
        /// Rebuilds everything each time the page is shown, in two independent try blocks. The
        /// chart block must run first because it sets lastLogDate, which the recommendation block
        /// reads for its inactivity prompts. The method is async void, so callers don't wait for it
        /// and any exception not caught inside would escape to the synchronization context.
        /// </summary>
        public override async void OnBeforeShow()
        {
			base.OnBeforeShow();
            Title = CurrentLog.Instance.ExerciseLog.Exercice.Label;
            // Clearing the set list and detaching the old plot model keeps the previous exercise's
            // content from showing while the new data loads.
            slSets.Children.Clear();

            if (plotView.Model != null)
            {
                plotView.Model = null;
            }

            // Stays null when the history fetch fails or returns no entries, and then both
            // inactivity prompts below are skipped.
            DateTime? lastLogDate = null;

            // Number of days for a light session, sent to the server. It becomes non-null only
            // when the user accepts a light session or the stored App.Days carries one over. Both
            // paths give a value above 9, capped at 50.
            int? sessionDays = null;

            #region PlotModel
            try
            {
                // The request uses the stored email and mass unit settings. If the list comes back
                // empty, Min below throws InvalidOperationException, the empty catch swallows it,
                // and the chart stays blank.
                _lastWorkoutLog = await SolmeVelRestClient.Instance.GetOneRMForExercise(new GetOneRMforExerciseModel
                {
                    Username = LocalDBManager.Instance.GetDBSetting("email").Value,
                    Massunit = LocalDBManager.Instance.GetDBSetting("massunit").Value,
                    ExerciseId = CurrentLog.Instance.ExerciseLog.Exercice.Id
                });

                var myModel = new OxyPlot.PlotModel {Title = AppResources.MAXSTRENGTHESTIMATELAST3WORKOUTS, Background = OxyPlot.OxyColors.Transparent, PlotAreaBackground = OxyPlot.OxyColors.Transparent, TitleColor = OxyPlot.OxyColors.Blue, TitleFontSize = 13, TitleFontWeight = 700, PlotAreaBorderColor = OxyPlot.OxyColors.Blue};

                double min, max;
                var massunit = LocalDBManager.Instance.GetDBSetting("massunit").Value;
                // Any stored value other than exactly "lb", including null, plots kilograms.
                if (massunit == null || massunit == "kg" || massunit != "lb")
                {
                    // Bounds are snapped outward to multiples of 10. For example, a lowest one-RM
                    // of 83.4 gives Floor(8.34)*10 = 80, and a highest of 97.2 gives
                    // Ceiling(9.72)*10 = 100. With the ±5 padding on the axis, the range becomes
                    // 75 to 105.
                    min = (double)(Math.Floor(_lastWorkoutLog.Min(o => o.OneRM.Kg) / 10) * 10);
                    max = (double)(Math.Ceiling(_lastWorkoutLog.Max(o => o.OneRM.Kg) / 10) * 10);
                }
                else
                {
                    min = (double)(Math.Floor(_lastWorkoutLog.Min(o => o.OneRM.Lb) / 10) * 10);
                    max = (double)(Math.Ceiling(_lastWorkoutLog.Max(o => o.OneRM.Lb) / 10) * 10);
                }
                
                // The vertical axis carries the strength values. The 5-unit margin on each side
                // keeps the extreme points and their labels inside the plot area.
                var linearAxis2 = new OxyPlot.Axes.LinearAxis
                {
                    Position = OxyPlot.Axes.AxisPosition.Left,
                    Minimum = min - 5,
                    Maximum = max + 5,
                    AxislineColor = OxyPlot.OxyColors.Blue,
                    ExtraGridlineColor = OxyPlot.OxyColors.Blue,
                    MajorGridlineColor = OxyPlot.OxyColors.Blue, //Couleur des repères lignes grille majeur
                    MinorGridlineColor = OxyPlot.OxyColors.Blue, //Couleur des repères lignes grille mineur
                    TextColor = OxyPlot.OxyColors.Blue,
                    TicklineColor = OxyPlot.OxyColors.Blue, //Couleur des repères 
                    TitleColor = OxyPlot.OxyColors.Blue //Couleur du titre
                };

                var linearAxis1 = new OxyPlot.Axes.DateTimeAxis
                {
                    Position = OxyPlot.Axes.AxisPosition.Bottom,
                    AxislineColor = OxyPlot.OxyColors.Blue,
                    ExtraGridlineColor = OxyPlot.OxyColors.Blue,
                    MajorGridlineColor = OxyPlot.OxyColors.Blue, //Couleur des repères lignes grille majeur
                    MinorGridlineColor = OxyPlot.OxyColors.Blue, //Couleur des repères lignes grille mineur
                    TextColor = OxyPlot.OxyColors.Blue,
                    TicklineColor = OxyPlot.OxyColors.Blue, //Couleur des repères 
                    TitleColor = OxyPlot.OxyColors.Blue //Couleur du titre
                };

                // Pan and zoom are turned off on both axes so touch gestures can't move the fixed
                // ranges computed here.
                linearAxis2.IsPanEnabled = false;
                linearAxis2.IsZoomEnabled = false;

                myModel.Axes.Add(linearAxis2);

                // The date axis is widened by one day on each side of the earliest and latest
                // entry, so the first and last markers don't sit on the plot border.
                linearAxis1.Minimum = OxyPlot.Axes.DateTimeAxis.ToDouble(_lastWorkoutLog.Min(l => l.OneRMDate).AddDays(-1));
                linearAxis1.Maximum = OxyPlot.Axes.DateTimeAxis.ToDouble(_lastWorkoutLog.Max(l => l.OneRMDate).AddDays(1));
                linearAxis1.IsPanEnabled = false;
                linearAxis1.IsZoomEnabled = false;

                myModel.Axes.Add(linearAxis1);

                // LabelFormatString "{1:0}" draws each point's y value, rounded to no decimals,
                // next to its marker.
                OxyPlot.Series.LineSeries lineSerie = new OxyPlot.Series.LineSeries
                {
                    Color = OxyPlot.OxyColors.Blue,
                    MarkerType = OxyPlot.MarkerType.Circle,
                    MarkerSize = 6,
                    MarkerStroke = OxyPlot.OxyColors.Blue,
                    MarkerFill = OxyPlot.OxyColors.Blue,
                    MarkerStrokeThickness = 1,
                    LabelFormatString = "{1:0}",
                    FontSize = 15,
                    TextColor = OxyPlot.OxyColors.Blue //Couleur des étiquettes
                };
                int count = 1;

                // Points are added in ascending date order so the line connects workouts
                // chronologically. lastLogDate ends as the LastLogDate of the entry with the
                // latest OneRMDate.
                foreach (var element in _lastWorkoutLog.OrderBy(w=> w.OneRMDate))
                {
                    lastLogDate = element.LastLogDate;
                    if (massunit == null || massunit == "kg" || massunit != "lb")
                    {
                        lineSerie.Points.Add(new OxyPlot.DataPoint(OxyPlot.Axes.DateTimeAxis.ToDouble(element.OneRMDate), Convert.ToDouble(element.OneRM.Kg)));
                    }
                    else
                    {
                        lineSerie.Points.Add(new OxyPlot.DataPoint(OxyPlot.Axes.DateTimeAxis.ToDouble(element.OneRMDate), Convert.ToDouble(element.OneRM.Lb)));
                    }

                    count++;
                }

                myModel.Series.Add(lineSerie);

                // Assigning the model to the view makes it render. Any exception before this point
                // leaves plotView.Model null from the reset above.
                plotView.Model = myModel;
            }
            catch
            {
                // Cannot display or no data
            }

            #endregion

            #region WorkoutRecommendation
            try
            {
                // The orange icon is hidden at the start and shown again only for a light session
                // or a deload, both decided below.
                IconOrange.IsVisible = false;

                string todaysMessage = "";

                // The match is exact: "Man" or "Woman", as onboarding stores it. Any other gender
                // value leaves the message empty.
                if(LocalDBManager.Instance.GetDBSetting("gender").Value == "Man")
                {
                    // A man with "FatBurning" gets the same text as "BuildMuscleBurnFat". "Custom"
                    // is checked in a separate if after the chain, and any reprange value not
                    // listed leaves the message empty.
                    if (LocalDBManager.Instance.GetDBSetting("reprange").Value == "BuildMuscle")
                    {
                        todaysMessage = AppResources.DoThisTodayToBuildMuscleFaster;
                    }
                    else if (LocalDBManager.Instance.GetDBSetting("reprange").Value == "BuildMuscleBurnFat")
                    {
                        todaysMessage = AppResources.DoThisTodayToBuildMuscleAndBurnFatFaster;
                    }
                    else if(LocalDBManager.Instance.GetDBSetting("reprange").Value == "FatBurning")
                    {
                        todaysMessage = AppResources.DoThisTodayToBuildMuscleAndBurnFatFaster;
                    }
                    
                    // This separate check runs after the if/else chain above. Its text is set only
                    // for the "Custom" value.
                    if(LocalDBManager.Instance.GetDBSetting("reprange").Value == "Custom")
                    {
                        todaysMessage = AppResources.DoThisTodayToProgressFaster;
                    }
                }

                if (LocalDBManager.Instance.GetDBSetting("gender").Value == "Woman")
                {
                    // The women's branch maps each reprange value to its own text. "Custom" uses
                    // the same text as for men.
                    if (LocalDBManager.Instance.GetDBSetting("reprange").Value == "BuildMuscle")
                    {
                        todaysMessage = AppResources.DoThisTodayToGetFitAndStrongFaster;
                    }
                    else if (LocalDBManager.Instance.GetDBSetting("reprange").Value == "BuildMuscleBurnFat")
                    {
                        todaysMessage = AppResources.DoThisTodayToGetFitAndLeanFaster;
                    }
                    else if (LocalDBManager.Instance.GetDBSetting("reprange").Value == "FatBurning")
                    {
                        todaysMessage = AppResources.DoThisTodayToGetFitAndBurnFatFaster;
                    }

                    if (LocalDBManager.Instance.GetDBSetting("reprange").Value == "Custom")
                    {
                        todaysMessage = AppResources.DoThisTodayToProgressFaster;
                    }
                }

                lblResult3.Text = todaysMessage;

                // Stays null unless a still-valid cached recommendation is found. In that case the
                // server call below is skipped.
                RecommendationModel reco = null;

                // Defaults are written before any read, because later code reads SetStyle and
                // QuickMode through .Value without a null check. The default set style is
                // RestPause.
                if(LocalDBManager.Instance.GetDBSetting("SetStyle") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("SetStyle", "RestPause");
                }

                if (LocalDBManager.Instance.GetDBSetting("QuickMode") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("QuickMode", "false");
                }

                var bodyPartname = "";

                // Only ids 2 to 10 give a name. Id 1 and any unlisted id leave it empty, and the
                // prompt texts below then fall back to the exercise label.
                switch ((CurrentLog.Instance.ExerciseLog.Exercice.BodyPartId))
                {
                    case 1:
                        break;
                    case 2:
                        bodyPartname = "Shoulders";
                        break;
                    case 3:
                        bodyPartname = "Chest";
                        break;
                    case 4:
                        bodyPartname = "Back";
                        break;
                    case 5:
                        bodyPartname = "Biceps";
                        break;
                    case 6:
                        bodyPartname = "Triceps";
                        break;
                    case 7:
                        bodyPartname = "Abs";
                        break;
                    case 8:
                        bodyPartname = "Legs";
                        break;
                    case 9:
                        bodyPartname = "Calves";
                        break;
                    case 10:
                        bodyPartname = "Neck";
                        break;
                }

                // Alert if no training since quite a long time
                if (lastLogDate != null)
                {
                    // Whole days since the last log, truncated. For example, 9.8 days gives 9,
                    // which does not trigger the light-session prompt here but falls in the 5–9
                    // extra-set range further down.
                    var days = (int)(DateTime.Now - lastLogDate.Value).TotalDays;
                    if (days > 9)
                    {
                        // The text names the body part when one is known and otherwise names the
                        // exercise. OK means a light session; Cancel keeps the normal session.
                        var options = new ConfirmConfig
                        {
                            Message = !string.IsNullOrEmpty(bodyPartname) ? ("The last time you trained " + bodyPartname.ToLower() + " was " + days + " " + AppResources.DaysAgoDoALightSessionToRecover) : ("The last time you trained " + CurrentLog.Instance.ExerciseLog.Exercice.Label + " " + AppResources.was + " " + days + " " + AppResources.DaysAgoDoALightSessionToRecover),
                            OkText = AppResources.LightSession,
                            CancelText = AppResources.Cancel
                        };
                        try
                        {
                            // Both style keys are backdated by one day before the question is
                            // asked. The cache check below needs the stored time to be later than
                            // now, so the cached recommendation is dropped and a fresh one is
                            // requested.
                            LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + CurrentLog.Instance.ExerciseLog.Exercice.Id + "Normal", DateTime.Now.AddDays(-1).ToString());
                            LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + CurrentLog.Instance.ExerciseLog.Exercice.Id + "RestPause", DateTime.Now.AddDays(-1).ToString());
                        }
                        catch (Exception)
                        {

                        }
                        // Loading waits here until the user answers, so the recommendation is
                        // fetched only after the light-session choice is known.
                        if (await UserDialogs.Instance.ConfirmAsync(options))
                        {
                            // The gap is capped at 50 days. For example, 73 days since the last
                            // session is sent as 50.
                            if(days > 50)
                            {
                                days = 50;
                            }
                            sessionDays = days;

                            try
                            {
                                // The choice is kept in App statics together with the workout and
                                // body part it was made for. The check below uses them to re-apply
                                // it on a later visit. A null workout template throws here, and
                                // that catch leaves the ids unchanged.
                                App.BodypartId = (int)CurrentLog.Instance.ExerciseLog.Exercice.BodyPartId;
                                App.WorkoutId = CurrentLog.Instance.CurrentWorkoutTemplate.Id;
                            }
                            catch(Exception e)
                            {
                                // ignored
                            }
                            App.Days = days;               
                        }
                        else
                        {
                            sessionDays = null;
                            // Declining resets the carried-over value, so the check below doesn't
                            // turn this visit back into a light session.
                            App.Days = 0;
                        }
                    }
                }

                try
                {
                    // Re-applies an earlier accepted light session when the page is shown again
                    // for the same workout template and body part, even though the prompt was not
                    // repeated. A null template throws, and the catch skips this step.
                    if(App.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id && App.BodypartId == (int)CurrentLog.Instance.ExerciseLog.Exercice.BodyPartId && App.Days > 9)
                    {
                        sessionDays = App.Days;
                    }
                }
                catch (Exception e)
                {
                   //ignored
                }

                // If light session
                if (sessionDays > 9)
                {
                    lblResult3.Text = "This a light session";
                    IconOrange.IsVisible = true;
                }
                else
                {
                    IconOrange.IsVisible = false;
                }

                // Cache keys combine the exercise id and set style. For example, exercise 42 in
                // RestPause uses "NbRepsGeneratedTime42RestPause" for the expiry and
                // "Reco42RestPause" for the saved recommendation.
                var setStyle =  LocalDBManager.Instance.GetDBSetting("SetStyle").Value;
                var exId = String.Format("{0}",CurrentLog.Instance.ExerciseLog.Exercice.Id);
                if (LocalDBManager.Instance.GetDBReco("NbRepsGeneratedTime"+exId+ setStyle) != null)
                {
                    try { 
                    // The stored expiry is parsed with Convert.ToDateTime. An empty value, or a
                    // parse failure caught below, means the cache is not used.
                    if (!string.IsNullOrEmpty(LocalDBManager.Instance.GetDBReco("NbRepsGeneratedTime" + exId + setStyle).Value) && Convert.ToDateTime(LocalDBManager.Instance.GetDBReco("NbRepsGeneratedTime" + exId + setStyle).Value) > DateTime.Now)
                    {
                        var recoContext = RecoContext.GetReco("Reco" + exId + setStyle);
                        if (recoContext != null)
                        {
                            reco = recoContext;
                        }
                    }
                    }catch(Exception)
                    {

                    }
                }

                long? workoutId = null;

                try
                {
                    // The workout id is sent only when the exercise was opened from a workout, not
                    // directly from an exercise. A missing template is ignored and leaves it null.
                    if (CurrentLog.Instance.IsFromExercise == false)
                    {
                        workoutId = CurrentLog.Instance.CurrentWorkoutTemplate.Id;
                    }
                }
                catch(Exception e)
                {
                    // ignored
                }

                // "Normal" uses the normal-sets endpoint, and every other style, including the
                // default RestPause, uses the rest-pause endpoint.
                if (LocalDBManager.Instance.GetDBSetting("SetStyle").Value == "Normal")
                {
                    // A cached recommendation is also discarded when its reps fall outside the
                    // user's stored range. For example, with repsminimum 8 and repsmaximum 12, a
                    // cached value of 6 reps triggers a new request.
                    if (reco == null || reco.Reps < Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("repsminimum").Value) || reco.Reps > Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("repsmaximum").Value))
                    {
                        reco = await SolmeVelRestClient.Instance.GetRecommendationNormalRIRForExercise(new GetRecommendationForExerciseModel
                        {
                            Username = LocalDBManager.Instance.GetDBSetting("email").Value,
                            ExerciseId = CurrentLog.Instance.ExerciseLog.Exercice.Id,
                            IsQuickMode = LocalDBManager.Instance.GetDBSetting("QuickMode").Value == "true" ? true : false,
                            LightSessionDays = sessionDays,
                            WorkoutId = workoutId
                        });
                    }
                }
                else
                {
                    if (reco == null || reco.Reps < Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("repsminimum").Value) || reco.Reps > Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("repsmaximum").Value))
                    {
                        reco = await SolmeVelRestClient.Instance.GetRecommendationRestPauseRIRForExercise(new GetRecommendationForExerciseModel
                        {
                            Username = LocalDBManager.Instance.GetDBSetting("email").Value,
                            ExerciseId = CurrentLog.Instance.ExerciseLog.Exercice.Id,
                            IsQuickMode = LocalDBManager.Instance.GetDBSetting("QuickMode").Value == "true" ? true : false,
                            LightSessionDays = sessionDays,
                            WorkoutId = workoutId
                        });
                    }
                }

                try
                {
                    // A deload turns off the max challenge. BeginButtonClicked then goes straight
                    // to the set page without the challenge prompt.
                    if (reco.IsDeload)
                    {
                        reco.IsMaxChallenge = false;
                    }

                    // sessionDays is non-null only for an accepted or carried-over light session,
                    // so this marks exactly those cases.
                    reco.IsLightSession = sessionDays != null ? true : false;

                    
                    // Saved under the same key that the cache lookup above reads for this exercise
                    // and set style.
                    RecoContext.SaveContexts("Reco" + exId + setStyle,reco);

                    // Alert if no training since quite a long time
                    if (lastLogDate != null)
                    {
                        var days = (int)(DateTime.Now - lastLogDate.Value).TotalDays;
                        // For a 5 to 9 day gap, the user is offered one extra set. This range does
                        // not overlap the light-session case, which starts above 9 days.
                        if (days >= 5 && days <= 9)
                        {
                            var options = new ConfirmConfig
                            {
                                Message = AppResources.TheLastTimeYouDid + " " + (!string.IsNullOrEmpty(bodyPartname) ? bodyPartname : CurrentLog.Instance.ExerciseLog.Exercice.Label) + " " + AppResources.was + " " + days + " " + AppResources.DaysAgoYouShouldBeFullyRecoveredDoExtraSet ,
                                OkText = AppResources.AddOneSet,
                                CancelText = AppResources.Cancel
                            };
                            if (await UserDialogs.Instance.ConfirmAsync(options))
                            {
                                // For plain sets the extra set adds a work set, for example 3 to
                                // 4. For rest-pause sets it adds a pause instead.
                                if (reco.NbPauses == 0)
                                {
                                    reco.Series = reco.Series + 1;
                                }
                                else
                                {
                                    reco.NbPauses = reco.NbPauses + 1;
                                }
                            }
                        }
                    }
                } catch (Exception e)
                {

                }

                // Here only the exact value "kg" takes the kilogram branch; null or any other unit
                // is checked in pounds. If reco is still null at this point, this read throws, and
                // the outer catch shows the connection alert.
                if (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg")
                {
                    // The recommended weight is floored at 1 kg or 2.5 lb, so a computed 0.4 kg is
                    // shown as 1 kg.
                    if (reco.Weight.Kg < 1)
                    {
                        // If value < 1 then at minimum 1
                        reco.Weight = new MultiUnityWeight(1, "kg", true);
                    }
                }
                else
                {
                    if (reco.Weight.Lb < new decimal(2.5))
                    {
                        reco.Weight = new MultiUnityWeight(new decimal(2.5), WeightUnities.lb, true);
                    }
                }

                // Easy popup
                try
                {
                    // The easy-exercise tip appears at most once per app run, because of the App
                    // flag. It appears only after the welcome tip has been acknowledged and while
                    // this tip has not been acknowledged yet.
                    if (reco.IsEasy && Config.ShowEasyExercisePopUp == false && Config.ShowWelcomePopUp3 == true && App.ShowEasyExercisePopUp == false)
                    {
                        App.ShowEasyExercisePopUp = true;
                        var ShowEasyExercisePopUp = new ConfirmConfig
                        {
                            Title = AppResources.ShowEasyExercisePopUpTitle,
                            Message = AppResources.ShowEasyExercisePopUpMessage,
                            OkText = AppResources.GotIt,
                            CancelText = AppResources.RemindMe,
                            OnAction = async (ok) =>
                            {
                                // "Got it" saves the acknowledgement in Config. "Remind me" leaves
                                // it false, so the tip can show again in a later run.
                                if (ok)
                                {
                                    Config.ShowEasyExercisePopUp = true;
                                }
                                else
                                {
                                    Config.ShowEasyExercisePopUp = false;
                                }
                            }
                        };
                        await Task.Delay(100);
                        UserDialogs.Instance.Confirm(ShowEasyExercisePopUp);
                    }
                }catch(Exception e)
                {
                    // ignored
                }

                bool isTimeBased = CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased;

                // The expiry is set to 24 hours from now on every display, also when the
                // recommendation came from the cache. Viewing the page again within a day
                // therefore keeps moving the expiry forward.
                LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime"+ exId + setStyle,DateTime.Now.AddDays(1).ToString());

                // The recommendation is stored per exercise id. BeginButtonClicked and
                // TriggeredClicked read it from here for the rest time and the challenge flag.
                if (CurrentLog.Instance.RecommendationsByExercise.ContainsKey(CurrentLog.Instance.ExerciseLog.Exercice.Id))
                {
                    CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id] = reco;
                }
                else
                {
                    CurrentLog.Instance.RecommendationsByExercise.Add(CurrentLog.Instance.ExerciseLog.Exercice.Id, reco);
                }

                var recoWeight = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? String.Format("{0:0.00}",SaveSetPage.RoundDownToNearestIncrement(reco.Weight.Kg,1)) : String.Format("{0:0.00}",SaveSetPage.RoundDownToNearestIncrement(reco.Weight.Lb,new decimal(2.5)));

                // The recommended rest is given in seconds and shown as mm:ss. For example, 90
                // seconds shows as "01:30", and the same text appears on every work-set and pause
                // line.
                var restTime = new TimeSpan(0, 0, CurrentLog.Instance.GetRecommendationRestTime(CurrentLog.Instance.ExerciseLog.Exercice.Id, false, reco.IsNormalSets,false));

                var reserTimeString = restTime.ToString("mm\\:ss");
                // Warm up display
                if (reco.WarmUpsList.Count > 0)
                {
                    var labelWarmUp = new Xamarin.Forms.Label { TextColor = AppThemeConstants.TextColorBlack, Text = (AppResources.WarmUp??""), FontAttributes = FontAttributes.Bold};
                    slSets.Children.Add(labelWarmUp);

                    for (var y =0; y < reco.WarmUpsList.Count;y++)
                    {
                        // Each line reads reps, unit text, weight, mass unit, then rest in
                        // brackets. The last warm-up rests 00:55, and the others rest 00:30 for
                        // bodyweight exercises and 00:40 otherwise. Time-based exercises say "sec
                        // at"/"secs at" instead of reps. Replace turns every comma in the finished
                        // line into a dot, which normalizes decimal commas from comma-decimal
                        // cultures.
                        var label = new Xamarin.Forms.Label { TextColor = Xamarin.Forms.Color.FromHex("#23253A"), Text = String.Format("{0} {1} {2} {3} ({4} {5})", reco.WarmUpsList[y].WarmUpReps, (isTimeBased == true ? reco.WarmUpsList[y].WarmUpReps <= 1 ? "sec at" : "secs at" : AppResources.RepsAt), (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? String.Format("{0:0.00}", SaveSetPage.RoundDownToNearestIncrement(reco.WarmUpsList[y].WarmUpWeightSet.Kg,1)) : String.Format("{0:0.00}", SaveSetPage.RoundDownToNearestIncrement(reco.WarmUpsList[y].WarmUpWeightSet.Lb,new decimal(2.5)))), (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs"), ((reco.WarmUpsList.Count-1) == y ? "00:55" : reco.IsBodyweight ? "00:30" : "00:40"), AppResources.Rest).Replace(",", "."), };
                        slSets.Children.Add(label);
                    }
                }

                var labelText = new Xamarin.Forms.Label { TextColor = AppThemeConstants.TextColorBlack,  };
                // The heading for unilateral exercises says the sets are for each side.
                labelText.Text = (CurrentLog.Instance.ExerciseLog.Exercice.IsUnilateral ? "Work sets (for each side):" : (AppResources.WorkSets ?? ""));
                labelText.FontAttributes = FontAttributes.Bold;
                var label2 = labelText;
                slSets.Children.Add(label2);

                // All repetitions list display
                for (var i = 0; i < reco.Series;i++)
                {
                    var label = new Xamarin.Forms.Label { TextColor = Xamarin.Forms.Color.FromHex("#23253A"), Text = String.Format("{0} {1} {2} {3} ({4} {5})", reco.Reps, (isTimeBased == true ? reco.Reps <= 1  ? "sec at" : "secs at" : AppResources.RepsAt), (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? String.Format("{0:0.00}", SaveSetPage.RoundDownToNearestIncrement(reco.Weight.Kg, 1)) : String.Format("{0:0.00}",SaveSetPage.RoundDownToNearestIncrement(reco.Weight.Lb,new decimal(2.5)))), (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs"), reserTimeString, AppResources.Rest).Replace(",", "."), };
                    slSets.Children.Add(label);
                }

                // Nbpauses
                for (var i = 0; i < reco.NbPauses; i++)
                {
                    // A pause with 0 recommended reps is shown as 1 rep, while the sec/secs
                    // wording still uses the raw NbRepsPauses value.
                    var label = new Xamarin.Forms.Label { TextColor = Xamarin.Forms.Color.FromHex("#23253A"), Text = String.Format("{0} {1} {2} {3} ({4} {5})", (reco.NbRepsPauses==0 ? 1 : reco.NbRepsPauses), (isTimeBased == true ? reco.NbRepsPauses <= 1 ? "sec at" : "secs at" : AppResources.RepsAt), (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? String.Format("{0:0.00}", SaveSetPage.RoundDownToNearestIncrement(reco.Weight.Kg, 1)) : String.Format("{0:0.00}",SaveSetPage.RoundDownToNearestIncrement(reco.Weight.Lb,new decimal(2.5)))), (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs"), reserTimeString, AppResources.Rest).Replace(",", "."), };
                    slSets.Children.Add(label);
                }

                // A deload is saved as the "RecoDeload" setting. Its message and icon replace the
                // light-session text, because this runs last.
                if (reco.IsDeload == true)
                {
                    LocalDBManager.Instance.SetDBSetting("RecoDeload", "true");

                    lblResult3.Text = AppResources.AttentionTodayIsADeload;
                    IconOrange.IsVisible = true;
                }
                else
                {
                    LocalDBManager.Instance.SetDBSetting("RecoDeload", "false");
                }
            }catch(Exception ex)
            {
                // Any failure in the recommendation block ends up here. The user sees the
                // internet-connection alert, and the exception is reported to App Center with its
                // stack trace.
                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.Error);
                var prop = new Dictionary<string, string>
                {
                    {"ExerciseChartPage_OnBeforeShow", ex.StackTrace ?? ""},
                };
                Crashes.TrackError(ex, prop);
            }

            #endregion
        }


        /// <summary>
        /// The welcome tip appears until the user taps "Got it", which is saved in Config. The App
        /// flag limits it to one showing per app run, even if the page appears several times.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Welcome popup to show likes dislike functionnality
            if (Config.ShowWelcomePopUp3 == false)
            {
                if(App.IsWelcomePopup3 == true)
                {
                    return;
                }
                App.IsWelcomePopup3 = true;
                var ShowWelcomePopUp3 = new ConfirmConfig
                {
                    Message = AppResources.ShowWelcomePopUp3Message,
                    Title = AppResources.ShowWelcomePopUp3Title,
                    OkText = AppResources.GotIt,
                    CancelText = AppResources.RemindMe,
                    OnAction = async (ok) =>
                    {
                        if (ok)
                        {
                            Config.ShowWelcomePopUp3 = true;
                        }
                        else
                        {
                            Config.ShowWelcomePopUp3 = false;
                        }
                    }
                };
                await Task.Delay(100);
                UserDialogs.Instance.Confirm(ShowWelcomePopUp3);
            }
        }

        /// <summary>
        /// After the user confirms, this writes the "max" challenge marker for the current exercise
        /// and set style and opens the set page. Canceling does nothing.
        /// </summary>
        async void ChallengeButtonClicked(object sender, EventArgs e)
        {
            var options = new ConfirmConfig
            {
                Title = AppResources.FeelStrongToday,
                Message = AppResources.TryAChallengeYouWillDoAsManyRepsAsYouCan,
                OkText = AppResources.Challenge,
                CancelText = AppResources.Cancel,
                OnAction = async (ok) =>
                {
                    if (ok)
                    {
                        var setStyle = LocalDBManager.Instance.GetDBSetting("SetStyle").Value;
                        var exId = String.Format("{0}",CurrentLog.Instance.ExerciseLog.Exercice.Id);
                        // Same key format as the cache keys, for example
                        // "RReps42RestPausechallenge". BeginButtonClicked and the decline path of
                        // TriggeredClicked clear it to an empty string.
                        LocalDBManager.Instance.SetDBReco("RReps" + exId + setStyle + "challenge", "max");
                        await PagesFactory.PushAsync<SaveSetPage>(false);
                    }
                }
            };
            UserDialogs.Instance.Confirm(options);
        }


        /// <summary>
        /// Called from BeginButtonClicked when the recommendation is a max challenge. Accepting
        /// works like the challenge button. Declining clears the marker, sets the rest timer the
        /// same way BeginButtonClicked does, and starts the normal set.
        /// </summary>
        async void TriggeredClicked()
        {
            var options = new ConfirmConfig
            {
                Title = "",
                Message = "Challenge day! Are you ready for a new record?",
                OkText = AppResources.GiveMeAChallenge,
                CancelText = AppResources.Cancel,
                OnAction = async (ok) =>
                {
                    if (ok)
                    {
                        var setStyle = LocalDBManager.Instance.GetDBSetting("SetStyle").Value;
                        var exId = String.Format("{0}", CurrentLog.Instance.ExerciseLog.Exercice.Id);
                        LocalDBManager.Instance.SetDBReco("RReps" + exId + setStyle + "challenge", "max");
                        await PagesFactory.PushAsync<SaveSetPage>(false);
                    }
                    else
                    {
                        var setStyle = LocalDBManager.Instance.GetDBSetting("SetStyle").Value;
                        var exId = String.Format("{0}", CurrentLog.Instance.ExerciseLog.Exercice.Id);
                        LocalDBManager.Instance.SetDBReco("RReps" + exId + setStyle + "challenge", "");

                        // The auto-timer setting defaults to on when it was never saved. With it
                        // on, the recommended rest in seconds is stored as the remaining timer
                        // value.
                        if (LocalDBManager.Instance.GetDBSetting("timer_autoset") == null)
                        {
                            LocalDBManager.Instance.SetDBSetting("timer_autoset", "true");
                        }

                        if (LocalDBManager.Instance.GetDBSetting("timer_autoset").Value == "true")
                        {
                            // This reads the recommendation that OnBeforeShow stored for this
                            // exercise. A missing entry would throw KeyNotFoundException inside
                            // the dialog callback.
                            LocalDBManager.Instance.SetDBSetting("timer_remaining", CurrentLog.Instance.GetRecommendationRestTime(CurrentLog.Instance.ExerciseLog.Exercice.Id, false, CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsNormalSets, false).ToString());
                        }

                        await PagesFactory.PushAsync<SaveSetPage>(false);
                    }
                }
            };
            UserDialogs.Instance.Confirm(options);
        }
        /// <summary>
        /// Starts a normal set: it clears any challenge marker, sets the rest timer and opens the
        /// set page. When the stored recommendation is a max challenge, the challenge prompt is
        /// shown instead. A missing recommendation or any other failure is only reported to App
        /// Center, and the page stays where it is.
        /// </summary>
        async void BeginButtonClicked(object sender, EventArgs e)
        {
            try
            {
                var setStyle = LocalDBManager.Instance.GetDBSetting("SetStyle").Value;
                var exId = String.Format("{0}",CurrentLog.Instance.ExerciseLog.Exercice.Id);
                // The marker is cleared before the challenge check. If the user then accepts the
                // challenge in TriggeredClicked, "max" is written again.
                LocalDBManager.Instance.SetDBReco("RReps" + exId + setStyle + "challenge", "");

                if (LocalDBManager.Instance.GetDBSetting("timer_autoset") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("timer_autoset", "true");
                }

                if (LocalDBManager.Instance.GetDBSetting("timer_autoset").Value == "true")
                {
                    LocalDBManager.Instance.SetDBSetting("timer_remaining", CurrentLog.Instance.GetRecommendationRestTime(CurrentLog.Instance.ExerciseLog.Exercice.Id, false, CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsNormalSets,false).ToString());
                }

                // The timer setup above has already run. The challenge prompt is shown without
                // waiting for it, and this method returns at once.
                if (CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsMaxChallenge == true)
                {
                    TriggeredClicked();
                    return;
                }

                await PagesFactory.PushAsync<SaveSetPage>(false);

            }
            catch (Exception ex)
            {
                var prop = new Dictionary<string, string>
                {
                    {"ExerciseChartPage_BeginButtonClick", ex.StackTrace ?? ""},
                };
                Crashes.TrackError(ex, prop);
            }
        }

        /// <summary>
        /// Maps axis values 1, 2 and 3 to the dates of list entries 2, 1 and 0, in reverse of the
        /// server's list order, not sorted by date. Dates are formatted as MM/dd/yyyy with the
        /// invariant culture. Any other value gives an empty string, and fewer than three entries
        /// makes ElementAt throw for the higher positions.
        /// </summary>
        private string _formatter(double d)
        {
            if (d == 1)
            {
                return _lastWorkoutLog.ElementAt(2).OneRMDate.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            }
            if (d == 2)
            {
                return _lastWorkoutLog.ElementAt(1).OneRMDate.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            }
            if (d == 3)
            {
                return _lastWorkoutLog.ElementAt(0).OneRMDate.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            }
            return "";
        }

        /// <summary>
        /// Formats with two decimals, or without decimals if they are .00
        /// </summary>
        public static string DoFormat(double myNumber)
        {
            // The value is formatted with two decimals in the current culture. For example, 12.0
            // becomes "12.00" and returns "12", while 12.5 stays "12.50". On a comma-decimal
            // culture, "12,50" is returned as "12.50".
            var s = string.Format("{0:0.00}", myNumber);

            if (s.EndsWith("00"))
            {
                return ((int)myNumber).ToString();
            }
            else
            {
                return s.Replace(",", ".");
            }
        }
    }

}

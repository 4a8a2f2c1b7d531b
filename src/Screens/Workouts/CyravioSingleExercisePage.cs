/*
 * Handles two flows on a workout page: opening the add-exercises page, and first-time setup of an
 * exercise, which prompts for a weight or a rep count and saves four starting sets. NewTapped
 * shows a one-time confirm dialog unless Config.AddExercisesPopUp is already set or
 * App.IsAddExercisesPopUp shows it was already displayed, and each branch ends by pushing
 * AddExercisesToWorkoutPage. RunExercise resets the shared CurrentLog.Instance.ExerciseLog, then
 * either uses a stored body weight or prompts for a value, and passes control on to
 * CyravioAskForReps or SetUpCompletePopup. SetUpCompletePopup reads the exercise id from that
 * shared log, so RunExercise must run first. It then builds four sets in kilograms, awaits the
 * server save and calls FetchReco.
 */
using System;
using Acr.UserDialogs;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVel.Screens.Workouts;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using SolmeVelWebApiSharedModel;
using SolmeVel;
using System.Globalization;

namespace SolmeVel.Screens.Workouts {
	public partial class CyravioSingleExercisePage : SolmeVelPage, INotifyPropertyChanged {

        async void NewTapped(object sender, EventArgs args)
        {
            if (!Config.AddExercisesPopUp)
            {
                // The in-memory App flag is set on the first tap, before the dialog is shown, so
                // later taps skip the dialog and go straight to the page.
                if (App.IsAddExercisesPopUp)
                {
                    AddExercises();
                    return;
                }
                else
                {
                    App.IsAddExercisesPopUp = true;

                    ConfirmConfig ShowAddExePopUp = new ConfirmConfig
                    {
                        Message = "Add exercises to and reorder any workout on the fly.",
                        Title = "Add exercises",
                        OkText = AppResources.GotIt,
                        CancelText = AppResources.RemindMe,
                        OnAction = async (ok) =>
                        {
                            // Either answer opens the add page. The answer only decides whether
                            // the persistent Config flag is true, which suppresses the dialog on
                            // later taps.
                            if (ok)
                            {
                                Config.AddExercisesPopUp = true;
                                AddExercises();
                            }
                            else
                            {
                                Config.AddExercisesPopUp = false;
                                AddExercises();
                            }
                        }
                    };

                    // Waits 100 ms before showing the confirm dialog. Confirm is not awaited, so
                    // the method returns and the dialog's OnAction continues the flow.
                    await Task.Delay(100);
                    UserDialogs.Instance.Confirm(ShowAddExePopUp);
                }
            }
            else
            {
                // This branch repeats AddExercises inline: it sets the same CurrentLog flag before
                // pushing the page.
                CurrentLog.Instance.IsAddingExerciseLocally = true;
                await PagesFactory.PushAsync<AddExercisesToWorkoutPage>(false);
            }
        }

        async void AddExercises() {
            CurrentLog.Instance.IsAddingExerciseLocally = true;
            await PagesFactory.PushAsync<AddExercisesToWorkoutPage>(false);
        }

        void ResetButtons()
        {
        }

        void ChangeButtonsEmphasis() {
        }

        protected async Task RunExercise(ExerciseWorkSetsModel m)
        {
            // Starts a fresh log for this exercise. SetUpCompletePopup later reads
            // ExerciseLog.Exercice.Id from this shared instance.
            CurrentLog.Instance.ExerciseLog = new WorkoutLogSerieModel();
            CurrentLog.Instance.ExerciseLog.Exercice = GetExerciseModel(m);

            try
            {
                var weight1 = -1M;
                // With a saved body weight no weight prompt is shown. The stored value is parsed
                // with the invariant culture in the user's massunit and converted to kilograms
                // through .Kg.
                if (m.IsBodyweight && LocalDBManager.Instance.GetDBSetting("BodyWeight") != null)
                {
                    //Bodyweight exercise
                    weight1 = new MultiUnityWeight(Convert.ToDecimal(LocalDBManager.Instance.GetDBSetting("BodyWeight").Value, CultureInfo.InvariantCulture), LocalDBManager.Instance.GetDBSetting("massunit").Value, true).Kg;
                    // For the exercise with Id 16508, the reps prompt is skipped and 29 reps are
                    // passed with the bodyweight rep pattern.
                    if (m.Id == 16508)
                    {
                        SetUpCompletePopup(weight1, m.Label, m, 29, true);
                    }
                    else
                    {
                        CyravioAskForReps(weight1, m.Label, m);
                    }
                    return;
                }

                //Different message if bodyweight
                var dialogMessage1 = m.IsBodyweight
                    ? AppResources.WhatsYourBodyWeight
                    : m.IsTimeBased ? "How many seconds can you " + m.Label + " very easily? I'll improve on your guess after your first workout."
                        : $"{AppResources.HowMuchCanYou} {m.Label} {AppResources.VeryEasily6TimesIWillImproveOnYourGuessAfterYourFirstWorkout}";

                // The prompt is not awaited. Its OnAction runs after the user answers, outside
                // this try block, so the catch below covers only this setup code.
                var firsttimeExercisePopup = new PromptConfig
                {
                    InputType = Device.RuntimePlatform.Equals("Android") ? InputType.Phone : InputType.DecimalNumber,
                    IsCancellable = true,
                    Title = $"{CurrentLog.Instance.ExerciseLog.Exercice.Label} {AppResources.Setup}",
                    Message = dialogMessage1,
                    Placeholder = "Tap to enter your weight",
                    OkText = AppResources.Ok,
                    MaxLength = 4,
                    OnAction = async (weightResponse) =>
                    {
                        if (weightResponse.Ok)
                        {
                            // Commas are turned into dots so that "2,5" parses as 2.5. Blank input
                            // or a value below 1, such as "0,5", closes the prompt without saving
                            // anything.
                            if (String.IsNullOrWhiteSpace(weightResponse.Value)
                                || Convert.ToDecimal(weightResponse.Value.Replace(",", "."), CultureInfo.InvariantCulture) < 1)
                            {
                                return;
                            }
                            var strTmp = weightResponse.Value.Replace(",", ".");
                            var weight = Convert.ToDecimal(strTmp, CultureInfo.InvariantCulture);
                            // For a bodyweight exercise the answer is the user's body weight. It
                            // is stored locally as an invariant string, sent to the server, and
                            // then the rep count is asked for.
                            if (m.IsBodyweight)
                            {
                                LocalDBManager.Instance.SetDBSetting("BodyWeight", weight.ToString(CultureInfo.InvariantCulture));
                                await SolmeVelRestClient.Instance.SetUserBodyWeight(new UserInfosModel
                                {
                                    BodyWeight = new MultiUnityWeight(weight, LocalDBManager.Instance.GetDBSetting("massunit").Value, true)
                                });

                                CyravioAskForReps(new MultiUnityWeight(weight, LocalDBManager.Instance.GetDBSetting("massunit").Value, true).Kg, m.Label, m);
                                return;
                            }
                            // For other exercises the entered weight, in the user's unit and
                            // converted to kg, goes straight to set creation with the default of 6
                            // reps.
                            SetUpCompletePopup(new MultiUnityWeight(weight, LocalDBManager.Instance.GetDBSetting("massunit").Value, true).Kg, m.Label, m);
                        }
                        else
                        {
                            // Cancelling clears IsNextExercise on the model and saves nothing.
                            m.IsNextExercise = false;
                        }
                    }
                };

                //Add onchangeMethod to wait until it's numeric before enabling the ok button
                firsttimeExercisePopup.OnTextChanged += new System.Action<PromptTextChangedArgs>(FirsttimeExercisePopup_OnTextChanged);

                UserDialogs.Instance.Prompt(firsttimeExercisePopup);
            }
            catch (Exception)
            {
                //No weight saved, lets continue
            }
        }

        protected async void CyravioAskForReps(decimal weight1, string exerciseName, ExerciseWorkSetsModel m)
        {
            // Repeats the Id 16508 shortcut so that callers reaching this method directly also
            // skip the reps prompt.
            if (m.Id == 16508)
            {
                SetUpCompletePopup(weight1, exerciseName, m, 29, true);
            }
            else
            {
                PromptConfig repsExercisePopup = new PromptConfig
                {
                    InputType = Device.RuntimePlatform.Equals("Android") ? InputType.Phone : InputType.DecimalNumber,
                    IsCancellable = true,
                    Title = m.Label + ": how many can you do easily?",
                    Placeholder = "Enter how many",
                    OkText = AppResources.Save,
                    MaxLength = 4,
                    OnAction = async (repsResponse) =>
                    {
                        if (repsResponse.Ok)
                        {
                            // Blank input or a value below 1 returns without saving. Unlike the
                            // weight prompt, commas are not replaced here.
                            if (String.IsNullOrWhiteSpace(repsResponse.Value)
                                || Convert.ToDecimal(repsResponse.Value, CultureInfo.InvariantCulture) < 1)
                            {
                                return;
                            }
                            // The count is used as whole reps for the first set. The bodyweight
                            // pattern in SetUpCompletePopup subtracts from it for the later sets.
                            var reps = Convert.ToInt32(repsResponse.Value, CultureInfo.InvariantCulture);

                            SetUpCompletePopup(weight1, exerciseName, m, reps, true);
                        }
                        else
                        {
                            m.IsNextExercise = false;
                        }
                    }
                };

                //Add onchangeMethod to wait until it's numeric before enabling the ok button
                repsExercisePopup.OnTextChanged += new System.Action<PromptTextChangedArgs>(ExerciseRepsPopup_OnTextChanged);

                UserDialogs.Instance.Prompt(repsExercisePopup);
            }
        }

        /// <summary>
        /// weight1 must already be in kilograms, because every set is built with the "kg" unit.
        /// </summary>
        protected async void SetUpCompletePopup(decimal weight1, string exerciseName, ExerciseWorkSetsModel exe, int reps = 6, bool IsBodyweight = false)
        {
            var serielog = new NewExerciceLogModel();
            // Depends on CurrentLog.Instance.ExerciseLog having been filled by RunExercise.
            serielog.ExerciseId = (int)CurrentLog.Instance.ExerciseLog.Exercice.Id;
            serielog.Username = LocalDBManager.Instance.GetDBSetting("email").Value;

            // Bodyweight sets keep the same weight and drop one rep per set, so reps = 10 gives
            // 10, 9, 8 and 7, and the Id 16508 path with 29 gives 29, 28, 27 and 26.
            if (IsBodyweight)
            {
                serielog.Weight1 = new MultiUnityWeight(weight1, "kg", true);
                serielog.Reps1 = reps.ToString();
                serielog.Weight2 = new MultiUnityWeight(weight1, "kg", true);
                serielog.Reps2 = (reps - 1).ToString();
                serielog.Weight3 = new MultiUnityWeight(weight1, "kg", true);
                serielog.Reps3 = (reps - 2).ToString();
                serielog.Weight4 = new MultiUnityWeight(weight1, "kg", true);
                serielog.Reps4 = (reps - 3).ToString();
            }
            else
            {
                // Weighted sets raise the entered weight by 1% and then lower each later set by 2%
                // of the one before. For example, 100 gives 101, 98.98, 97.0004 and 95.060392 kg,
                // each with the same rep count.
                weight1 = weight1 + (weight1 / 100);
                var weight2 = weight1 - (2*weight1) / 100;
                var weight3 = weight2 - (2*weight2) / 100;
                var weight4 = weight3 - (2*weight3) / 100;

                serielog.Weight1 = new MultiUnityWeight(weight1, "kg", true);
                serielog.Reps1 = reps.ToString();
                serielog.Weight2 = new MultiUnityWeight(weight2, "kg", true);
                serielog.Reps2 = reps.ToString();
                serielog.Weight3 = new MultiUnityWeight(weight3, "kg", true);
                serielog.Reps3 = reps.ToString();
                serielog.Weight4 = new MultiUnityWeight(weight4, "kg", true);
                serielog.Reps4 = reps.ToString();
            }
            // The save is awaited before FetchReco runs for the exercise, so FetchReco is called
            // only after the new sets have been sent.
            await SolmeVelRestClient.Instance.AddNewExerciseLogWithMoreSet(serielog);
            FetchReco(exe);
            
        }
    }
}

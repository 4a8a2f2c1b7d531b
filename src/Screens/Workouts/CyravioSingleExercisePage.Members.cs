/*
 * Builds and drives the single-exercise page. UpdateExerciseList fills the list with CurrentLog's
 * current exercise and a finish tile. FetchReco turns that exercise's recommendation into numbered
 * set rows and caches them per exercise id in CurrentLog, so a later call can reuse them. Set-row
 * edits are forwarded to WorkoutSetRows. The exercise menu's buttons open the video or settings,
 * swap or restore the exercise, or flip a stored deload or challenge choice; that flip drops the
 * cached rows and recommendation and runs FetchReco again. contextMenuStack holds the one open
 * menu, so opening another menu first closes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms;

namespace SolmeVel.Screens.Workouts
{
    // The fields and members the pieces of the single-exercise page use and none of them defines:
    // the page shows CurrentLog.CurrentExercise, opened from the exercise library, with its set
    // rows from the recommendation.
    public partial class CyravioSingleExercisePage
    {
        // For a time-based exercise, the seconds of the set to do (TimerBased).
        string timeRemain;

        // The exercise's settings were opened from its menu ("More").
        bool IsSettingsChanged;

        bool isAppear;
        bool _isAskedforLightSession;

        // The exercise and the finish tile.
        async Task UpdateExerciseList()
        {
            // Read from CurrentLog on every call, so calling this again, as OnRestore does, shows
            // whichever exercise is current at that moment.
            var exercise = CurrentLog.Instance.CurrentExercise;
            // Each call makes a new collection rather than clearing the old one, and ItemsSource
            // is reassigned below so the list binds to it. With no current exercise the list holds
            // only the finish tile.
            exerciseItems = new ObservableCollection<ExerciseWorkSetsModel>();
            if (exercise != null)
            {
                LblWorkoutName.Text = exercise.Label;
                exerciseItems.Add(new ExerciseWorkSetsModel
                {
                    Id = exercise.Id,
                    Label = exercise.Label,
                    BodyPartId = exercise.BodyPartId,
                    VideoUrl = exercise.VideoUrl,
                    IsBodyweight = exercise.IsBodyweight,
                    IsEasy = exercise.IsEasy,
                    IsSystemExercise = exercise.IsSystemExercise,
                    IsNormalSets = exercise.IsNormalSets,
                    IsUnilateral = exercise.IsUnilateral,
                    IsTimeBased = exercise.IsTimeBased,
                    IsMedium = exercise.IsMedium,
                    IsPlate = exercise.IsPlate,
                    RepsMinValue = exercise.RepsMinValue,
                    RepsMaxValue = exercise.RepsMaxValue,
                    Timer = exercise.Timer
                });
            }
            // The finish tile always ends the list. The cell height and SaveToCyravioApi tell it
            // apart from the exercise by IsFinishWorkoutExe.
            exerciseItems.Add(new ExerciseWorkSetsModel { IsFinishWorkoutExe = true });
            ExerciseListView.ItemsSource = exerciseItems;
            // Nothing here is asynchronous; this line only keeps the method awaitable for callers
            // such as OnRestore.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Uses the choose-workout page's conversion, so both pages build the same ExerciceModel
        /// from a row.
        /// </summary>
        ExerciceModel GetExerciseModel(ExerciseWorkSetsModel ee) => CyravioChooseYourWorkoutExercisePage.GetExerciseModel(ee);

        // The exercise's set rows from its recommendation (fetched unless the exercise has one):
        // the warm-ups, the work sets and the rest-pause sets, the first to do next; a stored
        // deload or challenge (the exercise's menu) is applied. sessionDays over 9 asks for a
        // light session.
        async Task FetchReco(ExerciseWorkSetsModel m, int? sessionDays = null)
        {
            try
            {
                // Rows already present mean the exercise is built. A caller that wants a rebuild
                // must Clear it first, as ToggleRecoChoice does.
                if (m.Count > 0)
                    return;
                // A missing setting counts as RestPause. The style picks the endpoint below and is
                // part of the deload and challenge keys.
                var setStyle = LocalDBManager.Instance.GetDBSetting("SetStyle")?.Value ?? "RestPause";
                if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef == null)
                    CurrentLog.Instance.WorkoutLogSeriesByExerciseRef = new Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>>();
                // Reuse needs both a recommendation and cached rows. ToggleRecoChoice removes
                // both, so its rebuild fetches afresh.
                if (m.RecoModel != null && CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.TryGetValue(m.Id, out var cached))
                {
                    foreach (var set in cached)
                        m.Add(set);
                    // Flipping the flag, rather than setting a fixed value, makes every call a
                    // change the list reacts to.
                    ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;
                    return;
                }
                if (m.RecoModel == null)
                {
                    // LightSessionDays is sent only when sessionDays is above 9. null or 9 gives
                    // null and 12 gives 12, because a lifted comparison with null is false.
                    var request = new GetRecommendationForExerciseModel
                    {
                        Username = LocalDBManager.Instance.GetDBSetting("email")?.Value,
                        ExerciseId = m.Id,
                        IsQuickMode = LocalDBManager.Instance.GetDBSetting("QuickMode")?.Value == "true",
                        LightSessionDays = sessionDays > 9 ? sessionDays : null
                    };
                    // Only a SetStyle of exactly "Normal" picks the normal endpoint; any other
                    // value, including the default, picks rest-pause.
                    m.RecoModel = setStyle == "Normal"
                        ? await SolmeVelRestClient.Instance.GetRecommendationNormalRIRForExerciseWithoutDeload(request)
                        : await SolmeVelRestClient.Instance.GetRecommendationRestPauseRIRForExerciseWithoutDeload(request);
                }
                var reco = m.RecoModel;
                // Set from sessionDays on every build, not kept from an earlier call; a null
                // sessionDays gives false.
                reco.IsLightSession = sessionDays > 9;
                // Deload wins over challenge, and ToggleRecoChoice keeps at most one of them set
                // anyway. The deload result replaces RecoModel, so the deloaded version is what
                // gets cached.
                if (LocalDBManager.Instance.GetDBReco("RReps" + m.Id + setStyle + "Deload")?.Value == "deload")
                    reco = m.RecoModel = reco.IsNormalSets ? RecoComputation.GetNormalDeload(reco) : RecoComputation.GetRestPauseDeload(reco);
                else if (LocalDBManager.Instance.GetDBReco("RReps" + m.Id + setStyle + "challenge")?.Value == "max")
                {
                    // Challenge raises reps by 10%, rounded up: 8 reps become ceil(8.8) = 9, and 5
                    // pause reps become ceil(5.5) = 6. This changes the recommendation object
                    // itself.
                    reco.Reps = (int)Math.Ceiling(reco.Reps * 1.1m);
                    reco.NbRepsPauses = (int)Math.Ceiling(reco.NbRepsPauses * 1.1m);
                }
                // The row takes its set style from the recommendation, and a unilateral exercise
                // starts on its first side.
                m.IsNormalSets = reco.IsNormalSets;
                m.IsFirstSide = m.IsUnilateral;
                if (CurrentLog.Instance.ExerciseLog == null)
                    CurrentLog.Instance.ExerciseLog = new WorkoutLogSerieModel();
                // ExerciseLog is created on first use and always points at the exercise built
                // last.
                CurrentLog.Instance.ExerciseLog.Exercice = GetExerciseModel(m);
                // Stored under the exercise id, replacing any earlier recommendation for it.
                CurrentLog.Instance.RecommendationsByExercise[m.Id] = reco;

                var setList = new List<WorkoutLogSerieModelRef>();
                // Every row shares the exercise's id, label and flags and the recommendation's
                // increments; only weight, reps, the warm-up flag and the title vary.
                WorkoutLogSerieModelRef Row(MultiUnityWeight weight, int reps, bool isWarmup, string title) => new WorkoutLogSerieModelRef
                {
                    Id = m.Id,
                    Weight = weight,
                    Reps = reps,
                    IsWarmups = isWarmup,
                    SetTitle = title,
                    ExerciseName = m.Label,
                    Increments = reco.Increments,
                    IsTimeBased = m.IsTimeBased,
                    IsUnilateral = m.IsUnilateral,
                    IsBodyweight = m.IsBodyweight,
                    IsNormalset = m.IsNormalSets
                };
                // Rows come in a fixed order: warm-ups, then Series work sets, then NbPauses
                // rest-pause sets at the work weight with NbRepsPauses reps. Only the first
                // warm-up gets a title, and a null warm-up list counts as none.
                for (int i = 0; i < (reco.WarmUpsList?.Count ?? 0); i++)
                    setList.Add(Row(reco.WarmUpsList[i].WarmUpWeightSet, reco.WarmUpsList[i].WarmUpReps, true, i == 0 ? "Let's warm up:" : ""));
                for (int i = 0; i < reco.Series; i++)
                    setList.Add(Row(reco.Weight, reco.Reps, false, "All right! Now let's try:"));
                for (int i = 0; i < reco.NbPauses; i++)
                    setList.Add(Row(reco.Weight, reco.NbRepsPauses, false, "All right! Now let's try:"));
                // The first non-warm-up row is marked and retitled; with 2 warm-ups that is the
                // third row.
                var firstWorkSet = setList.FirstOrDefault(s => !s.IsWarmups);
                if (firstWorkSet != null)
                {
                    firstWorkSet.IsFirstWorkSet = true;
                    firstWorkSet.SetTitle = "1st work set—you got this:";
                }
                // With no rows nothing is added or cached. A later call then skips the cache path
                // and rebuilds from the same RecoModel without fetching.
                if (setList.Count == 0)
                    return;
                // The header title is chosen in order: deload first, then light session, otherwise
                // empty. The first row is also the one to do next.
                setList.First().IsHeaderCell = true;
                setList.First().HeaderTitle = reco.IsDeload ? "Today is a deload" : reco.IsLightSession ? "This a light session" : "";
                setList.First().IsNext = true;
                setList.Last().IsLastSet = true;
                // Only the last row carries the side flag.
                setList.Last().IsFirstSide = m.IsFirstSide;
                for (int i = 0; i < setList.Count; i++)
                {
                    // Numbering runs over all rows, warm-ups included: 2 warm-ups, 3 work sets and
                    // 2 pauses give SET 1/7 through SET 7/7.
                    setList[i].SetNo = string.Format("SET {0}/{1}", i + 1, setList.Count);
                    m.Add(setList[i]);
                }
                // Taken from the first row, which is a warm-up when there are any; a row with no
                // weight gives 0.
                App.PCWeight = setList.First().Weight?.Kg ?? 0;
                // A new collection over the same row objects; the cache path above adds these back
                // on a later call.
                CurrentLog.Instance.WorkoutLogSeriesByExerciseRef[m.Id] = new ObservableCollection<WorkoutLogSerieModelRef>(setList);
                ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;
            }
            catch (Exception)
            {
            }
        }

        // "Finish and save workout": the sets done of each exercise go to the server (SaveSerie).
        void SaveToCyravioApi()
        {
            // Picks only real, unfinished exercises that have at least one finished set; the
            // finish tile and untouched exercises are skipped. ToList fixes the selection before
            // any SaveSerie runs.
            foreach (var exercise in exerciseItems.Where(x => !x.IsFinishWorkoutExe && !x.IsFinished && x.Cast<WorkoutLogSerieModelRef>().Any(s => s.IsFinished)).ToList())
                SaveSerie(exercise);
        }

        async void Back_Clicked(object sender, EventArgs e) => await PagesFactory.PopAsync();

        // Tapping the list closes the exercise menu.
        void ListTapped(object sender, EventArgs e)
        {
            // Closes the menu only when one is open, since HideContextButton needs
            // contextMenuStack.
            if (contextMenuStack != null)
                HideContextButton();
        }

        WorkoutLogSerieModelRef GetWorkoutLogSerieModelFromListViewItem(ItemTappedEventArgs e) => e.Item as WorkoutLogSerieModelRef;

        // A set's menu: add a set after it or delete it.
        void ContextMenu(WorkoutLogSerieModelRef model)
        {
            var config = new ActionSheetConfig();
            config.SetTitle(model.SetNo);
            // The action sheet does not change rows itself; each choice sends a message named
            // after its type, carrying the row.
            config.Add("Add set", () => MessagingCenter.Send(new AddSetMessage { model = model }, nameof(AddSetMessage)));
            config.Add("Delete set", () => MessagingCenter.Send(new DeleteSetMessage { model = model }, nameof(DeleteSetMessage)));
            config.SetCancel("Cancel");
            UserDialogs.Instance.ActionSheet(config);
        }

        /// <summary>
        /// These members forward set-row edits to WorkoutSetRows, passing the list view or the item
        /// collection as each edit needs.
        /// </summary>
        void UpdateOneRM(WorkoutLogSerieModelRef model, MultiUnityWeight weight, int reps) => WorkoutSetRows.Edited(ExerciseListView, model, weight, reps);

        void DeleteSetMessageTapped(WorkoutLogSerieModelRef model) => WorkoutSetRows.Delete(exerciseItems, model);

        void UpdateWeoghtRepsMessageTapped(WorkoutLogSerieModelRef model) => WorkoutSetRows.WeightRepsEdited(model);

        void AddSetMessageTapped(WorkoutLogSerieModelRef model) => WorkoutSetRows.AddAfter(exerciseItems, model);

        decimal TruncateDecimal(decimal value, int decimals) => WorkoutSetRows.Truncate(value, decimals);

        // The exercise cell's height: the finish tile is lower.
        void OnBindingContextChanged(object sender, EventArgs e)
        {
            var cell = (ViewCell)sender;
            // Any binding context that is not the finish tile, null included, gets the taller
            // height.
            cell.Height = (cell.BindingContext as ExerciseWorkSetsModel)?.IsFinishWorkoutExe == true ? 90 : 115;
        }

        // The exercise's menu: its buttons (video, swap or restore, deload and challenge when the
        // exercise is open, more) in place of the edit button.
        void OnContextMenuClicked(object sender, EventArgs e)
        {
            // Only one menu is open at a time, so an open one is closed first.
            if (contextMenuStack != null)
                HideContextButton();
            // The button's parent stack holds the menu buttons at indexes 0 to 5, in the order the
            // comment above lists them, and the edit button at index 6. The row model comes
            // through CommandParameter.
            var current = (StackLayout)((Button)sender).Parent;
            var m = (ExerciseWorkSetsModel)((Button)sender).CommandParameter;
            // Video shows only with a URL; swap or restore shows, never both; deload and challenge
            // show only for the next exercise.
            current.Children[0].IsVisible = !string.IsNullOrEmpty(m.VideoUrl);
            current.Children[1].IsVisible = !m.IsSwapTarget;
            current.Children[2].IsVisible = m.IsSwapTarget;
            current.Children[3].IsVisible = m.IsNextExercise;
            current.Children[4].IsVisible = m.IsNextExercise;
            current.Children[5].IsVisible = true;
            current.Children[6].IsVisible = false;
            contextMenuStack = current;
        }

        /// <summary>
        /// Expects an open menu: it hides buttons 0 to 5, shows the edit button again and forgets
        /// the stack.
        /// </summary>
        void HideContextButton()
        {
            for (int i = 0; i < 6; i++)
                contextMenuStack.Children[i].IsVisible = false;
            contextMenuStack.Children[6].IsVisible = true;
            contextMenuStack = null;
        }

        async void OnVideo(object sender, EventArgs e)
        {
            // The video page reads VideoExercise when it is shown, so it is set before the push.
            HideContextButton();
            CurrentLog.Instance.VideoExercise = GetExerciseModel((ExerciseWorkSetsModel)((Button)sender).CommandParameter);
            await PagesFactory.PushAsync<ExerciseVideoPage>();
        }

        async void OnSwap(object sender, EventArgs e)
        {
            var m = (ExerciseWorkSetsModel)((Button)sender).CommandParameter;
            HideContextButton();
            // The swap page reads this context. WorkoutId is 0 when no workout template is
            // current.
            CurrentLog.Instance.SwapContext = new SwapExerciseContext
            {
                WorkoutId = CurrentLog.Instance.CurrentWorkoutTemplate?.Id ?? 0,
                SourceExerciseId = m.Id,
                SourceBodyPartId = m.BodyPartId,
                Label = m.Label,
                IsBodyweight = m.IsBodyweight,
                IsSystemExercise = m.IsSystemExercise,
                IsEasy = m.IsEasy,
                VideoUrl = m.VideoUrl,
                BodyPartId = m.BodyPartId,
                IsUnilateral = m.IsUnilateral,
                IsTimeBased = m.IsTimeBased
            };
            await PagesFactory.PushAsync<Exercises.ChooseYourCustomExercisePage>(false);
        }

        // Undoes the swap whose target is this exercise.
        async void OnRestore(object sender, EventArgs e)
        {
            var m = (ExerciseWorkSetsModel)((Button)sender).CommandParameter;
            HideContextButton();
            var swaps = App.Current.SwapExericesContexts;
            // Removes every swap aimed at this exercise and saves the change before the list is
            // rebuilt.
            swaps.Swaps.RemoveAll(s => s.TargetExerciseId == m.Id);
            swaps.SaveContexts();
            await UpdateExerciseList();
        }

        // Deload or challenge: turns the exercise's stored choice (the other one goes off) on or
        // off and builds its sets again.
        void OnDeload(object sender, EventArgs e) => ToggleRecoChoice(sender, "Deload", "deload", "challenge");

        void OnChallenge(object sender, EventArgs e) => ToggleRecoChoice(sender, "challenge", "max", "Deload");

        void ToggleRecoChoice(object sender, string key, string value, string otherKey)
        {
            var m = (ExerciseWorkSetsModel)((Button)sender).CommandParameter;
            HideContextButton();
            // Uses the same key prefix as FetchReco ("RReps", the id and the set style, defaulting
            // to RestPause), so FetchReco finds the stored choice.
            var prefix = "RReps" + m.Id + (LocalDBManager.Instance.GetDBSetting("SetStyle")?.Value ?? "RestPause");
            // Pressing the same choice again clears it: challenge stored as max becomes empty when
            // pressed a second time.
            LocalDBManager.Instance.SetDBReco(prefix + key, LocalDBManager.Instance.GetDBReco(prefix + key)?.Value == value ? "" : value);
            // The other choice is always cleared, so at most one is ever set.
            LocalDBManager.Instance.SetDBReco(prefix + otherKey, "");
            // Dropping the cache, the recommendation and the rows makes FetchReco fetch and build
            // everything again.
            CurrentLog.Instance.WorkoutLogSeriesByExerciseRef?.Remove(m.Id);
            m.RecoModel = null;
            m.Clear();
            FetchReco(m);
        }

        // "More": the exercise's settings.
        async void OnReset(object sender, EventArgs e)
        {
            var m = (ExerciseWorkSetsModel)((Button)sender).CommandParameter;
            HideContextButton();
            CurrentLog.Instance.WorkoutTemplateCurrentExercise = GetExerciseModel(m);
            // Exercises with a video or from the system get the settings page; the others get the
            // custom settings page.
            if (!string.IsNullOrEmpty(m.VideoUrl) || m.IsSystemExercise)
                await PagesFactory.PushAsync<Exercises.ExerciseSettingsPage>();
            else
                await PagesFactory.PushAsync<Exercises.ExerciseCustomSettingsPage>();
            IsSettingsChanged = true;
        }
    }
}

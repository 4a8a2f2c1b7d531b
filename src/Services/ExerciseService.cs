using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SolmeVel.Controls;
using Xamarin.Forms;

namespace SolmeVel.Services
{
    // What the demo's set rows (SetsDemoCell) do to the demo workout (DemoUser's exercises): each
    // call changes the sets and exercises, whose rows show the change, and tells how it went.

    public class ServiceResult
    {
        public bool Success { get; set; }

        // What the user is told; MessageKey when the message is an AppResources key.
        public string Message { get; set; }
        public string MessageKey { get; set; }

        public string ExerciseName { get; set; }
    }

    public static class ExerciseService
    {
        // Typed reps must be a whole number from 0: other text is put back to the set's reps (an
        // empty field is left to be typed in).
        public static bool CheckRepsValidity(string text, ExerciseSet set)
        {
            if (string.IsNullOrEmpty(text) || int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out _))
                return true;
            set.InvokePropertyChanged(nameof(ExerciseSet.Reps));
            return false;
        }

        // A typed weight must be a number from 0: other text is put back to the set's weight.
        public static bool CheckWeightValidity(string text, ExerciseSet set)
        {
            if (string.IsNullOrEmpty(text) || double.TryParse(text.ReplaceWithDot(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _))
                return true;
            set.InvokePropertyChanged(nameof(ExerciseSet.WeightDouble));
            return false;
        }

        // The set is done: it shows its reps and weight, and the exercise's next set opens.
        public static ServiceResult SaveSetAndUpdateView(ExerciseSet set)
        {
            set.SetState = SetState.WeightSet;
            WorkoutData.Log(set);
            var next = set.Exercise?.Sets.FirstOrDefault(s => s.SetState == SetState.Locked);
            if (next != null)
                next.SetState = SetState.Unlocked;
            MessagingCenter.Send(set, TrainingViewModel.SetCompletedMessage);
            return new ServiceResult { Success = true, ExerciseName = set.Exercise?.Label, Message = "Saved a set for " + set.Exercise?.Label };
        }

        public static ServiceResult RemoveSetAndUpdateView(ExerciseSet set)
        {
            set.Exercise?.Sets.Remove(set);
            set.Exercise?.Remove(set);
            return new ServiceResult { Success = true, ExerciseName = set.Exercise?.Label };
        }

        // A set like the given one is added after the last, with the next number, as the
        // exercise's set to do.
        public static ServiceResult AddSetAndUpdateView(ExerciseSet set)
        {
            var exercise = set.Exercise;
            var added = new ExerciseSet
            {
                SetNo = "SET " + (int.Parse(exercise.Sets.Last().SetNo.Substring(4)) + 1),
                Type = set.Type,
                Reps = set.Reps,
                WeightDouble = set.WeightDouble,
                SetState = SetState.Unlocked
            };
            exercise.Sets.Add(added);
            if (exercise.IsNextExercise)
                exercise.Add(added);
            return new ServiceResult { Success = true, ExerciseName = exercise.Label, Message = "Added a set for " + exercise.Label };
        }
    }

    public static class ExerciseCombinationService
    {
        // The exercise is done, with the sets it has.
        public static ServiceResult SetFinishedExerciseAndUpdateView(DemoExercise exercise)
        {
            exercise.IsFinished = true;
            foreach (var set in exercise.Sets)
            {
                set.IsExerciseFinished = true;
                if (set.SetState == SetState.Unlocked)
                    set.SetState = SetState.Locked;
            }
            return new ServiceResult { Success = true, ExerciseName = exercise.Label, Message = exercise.Label + " finished" };
        }

        // The exercise is done before the one of nextExerciseId is opened (ExerciseCombinationView).
        public static ServiceResult SetFinishedExerciseAndUpdateViewAndMoveToNextExercise(DemoExercise exercise, int nextExerciseId) =>
            SetFinishedExerciseAndUpdateView(exercise);

        // The exercise is done before all its sets are: the sets left stay undone.
        public static ServiceResult UnFinishExerciseAndUpdateView(DemoExercise exercise) => SetFinishedExerciseAndUpdateView(exercise);
    }

    // The sets logged in the demo, and its exercises.
    public static class WorkoutData
    {
        static readonly List<ExerciseSet> logged = new List<ExerciseSet>();
        static int sessionStart;

        static IEnumerable<DemoExercise> Exercises => DemoUser.User.Exercises;

        // A new demo starts: the sets logged so far are of an earlier session.
        public static void NewSession() => sessionStart = logged.Count;

        public static void Log(ExerciseSet set) => logged.Add(set);

        // The last set of the exercise of that kind done in any session; with includeUnfinished,
        // the sets of the demo under way that are not done count too.
        public static ExerciseSet GetLastGymSet(long exerciseId, bool includeUnfinished, string type)
        {
            var sets = includeUnfinished ? logged.Concat(Exercises.SelectMany(e => e.Sets)) : logged;
            return sets.LastOrDefault(s => s.ExerciseId == exerciseId && s.Type == type);
        }

        public static ExerciseSet GetLastSetOfPreviousSession(long exerciseId, string type) =>
            logged.Take(sessionStart).LastOrDefault(s => s.ExerciseId == exerciseId && s.Type == type);

        // The exercises done together with the one finished (the same order) are done too.
        public static void PolishSameOrderForFinishedExercise(int order)
        {
            foreach (var exercise in Exercises.Where(e => e.Order == order && !e.IsFinished))
                ExerciseCombinationService.SetFinishedExerciseAndUpdateView(exercise);
        }

        // The first exercise not done, if any.
        public static DemoExercise GetNextExerciseCombination() => Exercises.FirstOrDefault(e => !e.IsFinished && !e.IsFinishWorkoutExe);
    }

    public static class UnitsService
    {
        // The user's weight unit ("kg" or "lb").
        public static string GetWeightUnit() => LocalDBManager.Instance.GetDBSetting("massunit")?.Value == "lb" ? "lb" : "kg";

        // count steps of the unit, as the weight buttons add or take them.
        public static double GetWeightUnitValues(int count, string unit) => count;
    }

    public static class RestAndTimerSettingsService
    {
        // The low end of the user's rep range.
        public static int GetDefaultReps() => int.TryParse(LocalDBManager.Instance.GetDBSetting("repsminimum")?.Value, out var reps) ? reps : 8;
    }

    public static class WeightCalculator
    {
        // The one-rep max of the exercise's heaviest set done: weight × (1 + 0.0333 × reps).
        public static double Calculate1RMFromMaxWeightForSet(ExerciseSet set)
        {
            var max = set.Exercise?.Sets.Where(s => s.IsFinished).OrderByDescending(s => s.WeightDouble).FirstOrDefault();
            return max == null ? 0 : (max.WeightDouble ?? 0) * (1 + 0.0333 * (max.Reps ?? 0));
        }
    }

    public static class WidgetsService
    {
        public static string ConvertToString(object value) => value == null ? "" : System.Convert.ToString(value);
    }

    public enum ToastTypes
    {
        Info
    }

    public static class Notifier
    {
        public static void Toast(string message) => Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage(message);

        // offset raises the toast above a panel open at the bottom of the screen.
        public static void Toast(string message, ToastTypes type, int offset) => Toast(message);
    }

    public static class LayoutService
    {
        // Whether the sets are shown a page at a time (a panel at the bottom of the screen).
        public static bool IsPaginatedSetsOpen { get; set; }
    }

    public class WorkoutSession
    {
        // For an exercise done one side at a time: whether it is, and whether the first side is on.
        public bool? IsFrontAndBackSeparate { get; set; }
        public bool? IsFirstSide { get; set; }
    }

    public static class AppData
    {
        public static WorkoutSession CurrentWorkoutSession { get; } = new WorkoutSession();
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using SolmeVel.Layout;
using SolmeVelWebApiSharedModel;

namespace SolmeVel.Screens.Workouts
{
    // What the workout pages do with a set row when its cell asks (the set messages): delete the
    // set, add one after it, take its edited weight and reps. The exercise's rows are numbered
    // again, its last row stays the last set, and the rows kept for the workout in progress
    // (CurrentLog, saved in App.WorkoutLogContext) follow.
    static class WorkoutSetRows
    {
        public static ExerciseWorkSetsModel ExerciseOf(IEnumerable<ExerciseWorkSetsModel> exercises, WorkoutLogSerieModelRef set) =>
            exercises?.FirstOrDefault(exercise => exercise.Contains(set));

        public static void Delete(IEnumerable<ExerciseWorkSetsModel> exercises, WorkoutLogSerieModelRef set)
        {
            var exercise = ExerciseOf(exercises, set);
            if (exercise == null || exercise.Count < 2)
                return;
            exercise.Remove(set);
            if (set.IsNext && !set.IsFinished)
            {
                var next = exercise.Cast<WorkoutLogSerieModelRef>().FirstOrDefault(s => !s.IsFinished);
                if (next != null)
                    next.IsNext = true;
            }
            Renumber(exercise);
        }

        public static void AddAfter(IEnumerable<ExerciseWorkSetsModel> exercises, WorkoutLogSerieModelRef set)
        {
            var exercise = ExerciseOf(exercises, set);
            if (exercise == null)
                return;
            var added = new WorkoutLogSerieModelRef
            {
                Id = set.Id,
                Weight = set.Weight,
                Reps = set.Reps,
                IsWarmups = set.IsWarmups,
                ExerciseName = set.ExerciseName,
                Increments = set.Increments,
                SetTitle = "All right! Now let's try:",
                IsTimeBased = set.IsTimeBased,
                IsUnilateral = set.IsUnilateral,
                IsFirstSide = set.IsFirstSide,
                IsBodyweight = set.IsBodyweight,
                IsNormalset = set.IsNormalset,
                IsNext = set.IsFinished && !exercise.Cast<WorkoutLogSerieModelRef>().Any(s => s.IsNext && !s.IsFinished)
            };
            exercise.Insert(exercise.IndexOf(set) + 1, added);
            Renumber(exercise);
        }

        // The set's weight and reps were edited: the set to do next sets the plate calculator's
        // weight.
        public static void WeightRepsEdited(WorkoutLogSerieModelRef set)
        {
            if (set.IsNext && decimal.TryParse(set.WeightDouble, NumberStyles.Number, CultureInfo.InvariantCulture, out var weight))
                App.PCWeight = weight;
            Save();
        }

        // The set's weight and reps were edited in its cell: it takes them and the list redraws.
        public static void Edited(SolmeVelListViewCache list, WorkoutLogSerieModelRef set, MultiUnityWeight weight, int reps)
        {
            set.Weight = weight;
            set.Reps = reps;
            WeightRepsEdited(set);
            list.IsCellUpdated = !list.IsCellUpdated;
        }

        public static void Renumber(ExerciseWorkSetsModel exercise)
        {
            var sets = exercise.Cast<WorkoutLogSerieModelRef>().ToList();
            for (int i = 0; i < sets.Count; i++)
            {
                sets[i].SetNo = string.Format("SET {0}/{1}", i + 1, sets.Count);
                sets[i].IsLastSet = i == sets.Count - 1;
            }
            if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef != null && CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(exercise.Id))
                CurrentLog.Instance.WorkoutLogSeriesByExerciseRef[exercise.Id] = new ObservableCollection<WorkoutLogSerieModelRef>(sets);
            Save();
        }

        static void Save()
        {
            try
            {
                App.Current.WorkoutLogContext.WorkoutLogSeriesByExerciseRef = CurrentLog.Instance.WorkoutLogSeriesByExerciseRef;
                App.Current.WorkoutLogContext.SaveContexts();
            }
            catch (Exception)
            {
            }
        }

        // value cut (not rounded) to decimals places: 2.20462 with 2 gives 2.2.
        public static decimal Truncate(decimal value, int decimals)
        {
            var factor = (decimal)Math.Pow(10, decimals);
            return Math.Truncate(value * factor) / factor;
        }
    }
}

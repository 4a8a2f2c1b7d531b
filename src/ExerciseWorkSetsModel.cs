/*
 * Groups logged sets under one exercise of a workout. Because it is an ObservableCollection,
 * adding or removing a set updates any list bound to it. The exercise's own data rides along as
 * properties. Only label, count, body part and the finished, next, finish-workout and swap flags
 * raise PropertyChanged; the rest are plain properties.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SolmeVelWebApiSharedModel;

namespace SolmeVel
{
    // One exercise of the workout in progress, holding its set rows.
    public class ExerciseWorkSetsModel : ObservableCollection<WorkoutLogSerieModel>
    {
        string label, countNo;
        long? bodyPartId;
        bool isFinished, isNextExercise, isFinishWorkoutExe, isSwapTarget;

        /// <summary>
        /// Raises PropertyChanged under the caller's property name only when the value really
        /// changes, so setting the same value twice notifies once. The static Equals also handles
        /// nulls.
        /// </summary>
        void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(new PropertyChangedEventArgs(name));
        }

        public long Id { get; set; }
        public string Label { get => label; set => Set(ref label, value); }
        public string CountNo { get => countNo; set => Set(ref countNo, value); }
        public long? BodyPartId { get => bodyPartId; set => Set(ref bodyPartId, value); }
        public bool IsFinished { get => isFinished; set => Set(ref isFinished, value); }
        public bool IsNextExercise { get => isNextExercise; set => Set(ref isNextExercise, value); }
        public bool IsFinishWorkoutExe { get => isFinishWorkoutExe; set => Set(ref isFinishWorkoutExe, value); }
        public bool IsSwapTarget { get => isSwapTarget; set => Set(ref isSwapTarget, value); }
        /// <summary>
        /// From here on the properties are plain: changing one after it is bound does not refresh
        /// the screen.
        /// </summary>
        public string VideoUrl { get; set; }
        public string SetStyle { get; set; }
        public RecommendationModel RecoModel { get; set; }
        public bool IsBodyweight { get; set; }
        public bool IsEasy { get; set; }
        public bool IsFirstSide { get; set; }
        public bool IsMedium { get; set; }
        public bool IsNormalSets { get; set; }
        public bool IsPlate { get; set; }
        public bool IsPopup { get; set; }
        public bool IsPyramid { get; set; }
        public bool IsSelected { get; set; }
        public bool IsSystemExercise { get; set; }
        public bool IsTimeBased { get; set; }
        public bool IsUnilateral { get; set; }
        public int? RepsMinValue { get; set; }
        public int? RepsMaxValue { get; set; }
        public int? Timer { get; set; }
        public long? WorkoutGroupId { get; set; }
    }
}

using System.Globalization;
using System.Runtime.CompilerServices;
using SolmeVelWebApiSharedModel;

namespace SolmeVel
{
    // One set row of an exercise in a workout: the logged set with what the row shows.
    public class WorkoutLogSerieModelRef : WorkoutLogSerieModelEx
    {
        string setTitle, setNo, headerImage, headerTitle, exerciseName;
        bool isFinished, isFirstWorkSet, isActive, isNext, isLastSet, isUnilateral, isFirstSide, isBodyweight, isEditing, isSizeChanged, isLastWarmupSet, isHeaderCell, isExerciseFinished, isTimeBased, isNormalset, showWorkTimer, isBackOffSet, isNextBackOffSet;

        bool Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(name);
            return true;
        }

        public string SetTitle { get => setTitle; set => Set(ref setTitle, value); }
        public string SetNo { get => setNo; set => Set(ref setNo, value); }
        public string HeaderImage { get => headerImage; set => Set(ref headerImage, value); }
        public string HeaderTitle { get => headerTitle; set => Set(ref headerTitle, value); }
        public string ExerciseName { get => exerciseName; set => Set(ref exerciseName, value); }
        public bool IsFinished { get => isFinished; set => Set(ref isFinished, value); }
        public bool IsFirstWorkSet { get => isFirstWorkSet; set => Set(ref isFirstWorkSet, value); }
        public bool IsActive { get => isActive; set => Set(ref isActive, value); }
        public bool IsNext { get => isNext; set => Set(ref isNext, value); }
        public bool IsLastSet { get => isLastSet; set => Set(ref isLastSet, value); }
        public bool IsUnilateral { get => isUnilateral; set => Set(ref isUnilateral, value); }
        public bool IsFirstSide { get => isFirstSide; set => Set(ref isFirstSide, value); }
        public bool IsBodyweight { get => isBodyweight; set => Set(ref isBodyweight, value); }
        public bool IsEditing { get => isEditing; set => Set(ref isEditing, value); }
        public bool IsSizeChanged { get => isSizeChanged; set => Set(ref isSizeChanged, value); }
        public bool IsLastWarmupSet { get => isLastWarmupSet; set => Set(ref isLastWarmupSet, value); }
        public bool IsHeaderCell { get => isHeaderCell; set => Set(ref isHeaderCell, value); }
        public bool IsExerciseFinished { get => isExerciseFinished; set => Set(ref isExerciseFinished, value); }
        public bool IsTimeBased { get => isTimeBased; set => Set(ref isTimeBased, value); }
        public bool IsNormalset { get => isNormalset; set => Set(ref isNormalset, value); }
        public bool ShowWorkTimer { get => showWorkTimer; set => Set(ref showWorkTimer, value); }
        public bool IsBackOffSet { get => isBackOffSet; set => Set(ref isBackOffSet, value); }
        public bool IsNextBackOffSet { get => isNextBackOffSet; set => Set(ref isNextBackOffSet, value); }

        // The recommendation's weight increments, for rounding the set's weight.
        public MultiUnityWeight Increments { get; set; }

        // Where the set stands in its exercise, for finding the set to go to (the workout list's
        // snap): its exercise, its number, its mini set and parent set, its kind ("normal", ...)
        // and set style, whether it is done and whether it is the one to go to.
        public long ExerciseRef { get; set; }
        public int SetNumber { get; set; }
        public int MiniSetNumber { get; set; }
        public int ParentSetNumber { get; set; }
        public string WorkSetTypeRef { get; set; }
        public string SetStyle { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsSnapTarget { get; set; }

        // The weight in the user's unit ("massunit"), as the row's entry shows and edits it.
        [Newtonsoft.Json.JsonIgnore]
        public string WeightDouble
        {
            get => Weight == null ? "0.00" : (LocalDBManager.Instance.GetDBSetting("massunit")?.Value == "kg" ? Weight.Kg : Weight.Lb).ToString("0.00", CultureInfo.InvariantCulture);
            set
            {
                if (decimal.TryParse(value?.ReplaceWithDot(), NumberStyles.Number, CultureInfo.InvariantCulture, out var weight))
                {
                    Weight = new MultiUnityWeight(weight, LocalDBManager.Instance.GetDBSetting("massunit")?.Value == "kg" ? "kg" : "lb");
                    OnPropertyChanged(nameof(WeightDouble));
                }
            }
        }
    }
}

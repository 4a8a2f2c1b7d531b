using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolmeVel
{
    // One set of an exercise of the demo workout, as its row (SetsDemoCell) shows it: its number,
    // reps and weight, and where it stands (SetState): the set to do now (Unlocked), a set done
    // (WeightSet, its reps and weight set) or a set not open yet (Locked).
    public class ExerciseSet : INotifyPropertyChanged
    {
        int? reps;
        double? weightDouble;
        SetState setState;
        bool isLastSet, isExerciseFinished;

        public event PropertyChangedEventHandler PropertyChanged;

        void Changed([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        // The rows showing the property show it again.
        public void InvokePropertyChanged(string name) => Changed(name);

        bool Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
                return false;
            field = value;
            Changed(name);
            return true;
        }

        public long ExerciseId { get; set; }

        // The exercise the set is of (set when it is added to the exercise's sets).
        public DemoExercise Exercise { get; set; }

        // The kind of set ("normal" when none is given); the sets of another time are looked up by it.
        public string Type { get; set; } = "normal";

        public string SetNo { get; set; }
        public string SetTitle { get; set; }
        public bool IsHeaderCell { get; set; }
        public string HeaderImage { get; set; }
        public string HeaderTitle { get; set; }
        public bool IsTimeBased { get; set; }
        public bool IsBodyweight { get; set; }
        public bool IsEditing { get; set; }
        public bool IsFirstSide { get; set; }

        public int? Reps
        {
            get => reps;
            set => Set(ref reps, value);
        }

        public double? WeightDouble
        {
            get => weightDouble;
            set
            {
                if (Set(ref weightDouble, value))
                    Changed(nameof(WeightSingal));
            }
        }

        // The weight as the row of a set done shows it.
        public string WeightSingal => WeightDouble?.ToString("0.##");

        public SetState SetState
        {
            get => setState;
            set
            {
                if (!Set(ref setState, value))
                    return;
                Changed(nameof(IsNext));
                Changed(nameof(IsFinished));
            }
        }

        public bool IsNext => SetState == SetState.Unlocked;

        public bool IsFinished => SetState == SetState.WeightSet;

        public bool IsLastSet
        {
            get => isLastSet;
            set => Set(ref isLastSet, value);
        }

        public bool IsExerciseFinished
        {
            get => isExerciseFinished;
            set => Set(ref isExerciseFinished, value);
        }
    }
}

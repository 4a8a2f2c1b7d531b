using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using SolmeVel.Services;
using Xamarin.Forms;

namespace SolmeVel
{
    // The demo workout a new user tries (DemoWorkoutPage builds it): its exercises, each with its
    // sets, kept on the demo user and shown by the demo pages.

    // What shares the demo's Temp value: the training data and each of its exercises.
    public interface MeTemp
    {
        object Temp { get; set; }
    }

    // The states a set of the demo can be in (ExerciseSet.SetState).
    public enum SetState
    {
        Unlocked,
        WeightSet,
        Locked
    }

    public static class DemoSetState
    {
        // A set of the demo with the given number, the default reps and no weight yet.
        public static ExerciseSet CreateGeneric(int number) => new ExerciseSet
        {
            SetNo = "SET " + number,
            Reps = RestAndTimerSettingsService.GetDefaultReps(),
            WeightDouble = 0
        };
    }

    // An exercise of the demo: its card (number, name, body part, whether it is open, done, or the
    // finish tile) and its sets. The card is a group of the demo pages' list, whose rows are the
    // sets while it is open (IsNextExercise).
    public class DemoExercise : ObservableCollection<ExerciseSet>, MeTemp
    {
        string countNo;
        bool isNextExercise, isFinished;

        public DemoExercise(int id, string label) : this(id, label, false)
        {
        }

        // An exercise done for time (an interval set) when isTimeBased.
        public DemoExercise(int id, string label, bool isTimeBased)
        {
            Id = id;
            Label = label;
            IsTimeBased = isTimeBased;
            Sets.CollectionChanged += Sets_CollectionChanged;
        }

        public int Id { get; }
        public string Label { get; }
        public bool IsTimeBased { get; }
        public long? BodyPartId { get; set; }
        public string VideoUrl { get; set; }
        public bool IsSwapTarget { get; set; }
        public bool IsFinishWorkoutExe { get; set; }
        public int DisplayMode { get; set; }
        public object Temp { get; set; }

        // Its place in the workout, and the exercise done with it next, if any.
        public int Order { get; set; }
        public int? NextExerciseCombinationId { get; set; }

        public ObservableCollection<ExerciseSet> Sets { get; } = new ObservableCollection<ExerciseSet>();

        public string CountNo
        {
            get => countNo;
            set { countNo = value; InvokePropertyChanged(nameof(CountNo)); }
        }

        public bool IsNextExercise
        {
            get => isNextExercise;
            set { isNextExercise = value; InvokePropertyChanged(nameof(IsNextExercise)); }
        }

        public bool IsFinished
        {
            get => isFinished;
            set { isFinished = value; InvokePropertyChanged(nameof(IsFinished)); }
        }

        public void InvokePropertyChanged(string name) => OnPropertyChanged(new PropertyChangedEventArgs(name));

        // A set added is of this exercise, and only the last set is the last one.
        void Sets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (ExerciseSet set in e.NewItems ?? new ExerciseSet[0])
            {
                set.Exercise = this;
                set.ExerciseId = Id;
                set.IsTimeBased = IsTimeBased;
            }
            foreach (var set in Sets)
                set.IsLastSet = set == Sets.Last();
        }
    }

    // The demo's user: the exercises of the demo under way.
    public class DemoUser
    {
        public static DemoUser User { get; } = new DemoUser();

        public ObservableCollection<DemoExercise> Exercises { get; } = new ObservableCollection<DemoExercise>();
    }

    // The training the demo's popup shows.
    public class TrainingData : MeTemp, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<DemoExercise> Exercises { get; } = new ObservableCollection<DemoExercise>();

        public object Temp { get; set; }

        public void InvokePropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public static class TrainingViewModel
    {
        // Sent, with the set as sender, when a set of the demo is saved.
        public const string SetCompletedMessage = "SetCompletedMessage";
    }

    // The demo's popup (DemoWorkoutPage): its training, and what it hears of the demo's sets.
    public class DemoWorkoutViewModel
    {
        public TrainingData CurrentTrainingData { get; } = new TrainingData();

        public void Subscribe(string key, Action<ExerciseSet> action) =>
            MessagingCenter.Subscribe<ExerciseSet>(this, key, action);
    }

    // What the demo's exercise page shows: one exercise.
    public class ExerciseDataModel
    {
        public ExerciseDataModel(DemoExercise exercise)
        {
            Exercise = exercise;
        }

        public DemoExercise Exercise { get; }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Newtonsoft.Json;
using SolmeVelWebApiSharedModel;

namespace SolmeVel
{
    // What the app keeps between runs, each kind in a JSON file of the app's data folder.
    public abstract class SavedContext
    {
        static string PathOf(Type type) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), type.Name + ".json");

        public void SaveContexts() => File.WriteAllText(PathOf(GetType()), JsonConvert.SerializeObject(this));

        // What was saved last, or a new context when nothing was (or it can't be read).
        public static T Load<T>() where T : SavedContext, new()
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(PathOf(typeof(T)))) ?? new T();
            }
            catch (Exception)
            {
                return new T();
            }
        }
    }

    // The last statistics shown on the home page.
    public class UserWorkoutContext : SavedContext
    {
        public GetUserWorkoutLogAverageResponse workouts { get; set; }
    }

    // The set rows of the workout in progress, by exercise.
    public class WorkoutLogContext : SavedContext
    {
        public Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>> WorkoutLogSeriesByExerciseRef { get; set; } = new Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>>();
    }

    // The exercises swapped in workouts.
    public class SwapExerciseContexts : SavedContext
    {
        public List<SwapExerciseContext> Swaps { get; set; } = new List<SwapExerciseContext>();
    }

    // The exercises of each workout, as the user ordered or added them.
    public class WorkoutListContext : SavedContext
    {
        public Dictionary<long, List<ExerciceModel>> WorkoutsByExercise { get; set; } = new Dictionary<long, List<ExerciceModel>>();
    }
}

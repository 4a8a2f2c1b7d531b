using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SolmeVelWebApiSharedModel;

namespace SolmeVel
{
    // The state of the session in progress: the workout and exercise being done, the sets logged
    // so far and the recommendations fetched for them.
    public class CurrentLog
    {
        public static CurrentLog Instance { get; } = new CurrentLog();

        public WorkoutTemplateModel CurrentWorkoutTemplate { get; set; }
        public WorkoutTemplateGroupModel CurrentWorkoutTemplateGroup { get; set; }
        public WorkoutTemplateModel WorkoutTemplateSettings { get; set; }
        public ExerciceModel WorkoutTemplateCurrentExercise { get; set; }
        public ExerciceModel CurrentExercise { get; set; }
        public ExerciceModel VideoExercise { get; set; }
        public WorkoutLogSerieModel ExerciseLog { get; set; }
        public SwapExerciseContext SwapContext { get; set; }
        public ObservableCollection<WorkoutTemplateGroupModel> workoutOrderItems { get; set; }

        public Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>> WorkoutLogSeriesByExerciseRef { get; set; } = new Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>>();
        public Dictionary<long, ObservableCollection<WorkoutLogSerieModelEx>> WorkoutLogSeriesByExercise { get; set; } = new Dictionary<long, ObservableCollection<WorkoutLogSerieModelEx>>();
        public Dictionary<long, List<ExerciceModel>> WorkoutsByExercise { get; set; } = new Dictionary<long, List<ExerciceModel>>();
        public Dictionary<long, RecommendationModel> RecommendationsByExercise { get; set; } = new Dictionary<long, RecommendationModel>();
        public Dictionary<long, List<OneRMModel>> Exercise1RM { get; set; } = new Dictionary<long, List<OneRMModel>>();
        public List<WorkoutLogSerieModel> LastSerieModelList { get; set; }

        // The page that opened the exercise settings or the end of an exercise, to go back to.
        public Type ExerciseSettingsPage { get; set; }
        public Type EndExerciseActivityPage { get; set; }

        public string ChannelUrl { get; set; }
        public decimal CurrentWeight { get; set; }

        public bool WorkoutStarted { get; set; }
        public bool getUserWorkoutLogLoaded { get; set; }
        public bool IsAddingExerciseLocally { get; set; }
        public bool IsAddedExercises { get; set; }
        public bool IsBodyPartUpdated { get; set; }
        public bool IsFromExercise { get; set; }
        public bool IsFromEndExercise { get; set; }
        public bool IsSessionContinued { get; set; }
        public bool IsDemoRunningStep1 { get; set; }
        public bool IsDemoRunningStep2 { get; set; }
        public bool ShowWelcomePopUp { get; set; }

        // The rest before the next set of an exercise, in seconds. It follows the recommended reps:
        // heavy sets of few reps rest longest; rest-pause sets and the move to the next exercise
        // rest less; warm-ups rest least.
        public int GetRecommendationRestTime(long exerciseId, bool toNextExercise, bool isNormalSets, bool isWarmup)
        {
            if (isWarmup)
                return 40;
            var reps = RecommendationsByExercise.TryGetValue(exerciseId, out var reco) ? reco.Reps : 10;
            var rest = reps <= 5 ? 180 : reps <= 8 ? 150 : reps <= 12 ? 120 : reps <= 15 ? 90 : 60;
            if (!isNormalSets)
                rest = Math.Min(rest, 60);
            return toNextExercise ? Math.Min(rest, 90) : rest;
        }
    }
}

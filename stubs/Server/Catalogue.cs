// Part of the web API stand-in: the catalogue (system exercises by body part, programs of
// workouts with their level-up rule, featured programs with their unlock codes) read from
// catalogue.json beside the server, how a user sees it (own exercises, workouts and programs
// beside it, workouts adapted to the equipment), and the user's progress through a program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using SolmeVelWebApiSharedModel;

namespace SolmeVelServer
{
    public class ExerciseData
    {
        public long Id { get; set; }
        public string Label { get; set; }
        // "plate", "dumbbell", "pully" or "chinupbar"; null for none.
        public string Equipment { get; set; }
        // The exercise done instead when the equipment is missing.
        public long? AlternativeId { get; set; }
        public bool IsBodyweight { get; set; }
        public bool IsEasy { get; set; }
        public bool IsTimeBased { get; set; }
        public bool IsUnilateral { get; set; }
        // Where its video is; null for none.
        public string VideoUrl { get; set; }
        [JsonIgnore] public long BodyPartId { get; set; }
    }

    public class BodyPartData
    {
        public long Id { get; set; }
        public string Label { get; set; }
        public List<ExerciseData> Exercises { get; set; } = new List<ExerciseData>();
    }

    public class WorkoutData
    {
        public long Id { get; set; }
        public string Label { get; set; }
        public List<long> Exercises { get; set; } = new List<long>();
    }

    // Exercise settings a featured program applies (UpdateSettingsForProgram) and its rest time.
    public class ProgramSettings
    {
        public int RepsMinimum { get; set; }
        public int RepsMaximum { get; set; }
        public int? SetCount { get; set; }
        public bool? IsNormalSets { get; set; }
        public int? Timer { get; set; }
    }

    public class ProgramData
    {
        public long Id { get; set; }
        public string Label { get; set; }
        public int? Level { get; set; }
        public int RequiredWorkoutToLevelUp { get; set; }
        public long? NextProgramId { get; set; }
        public string UnlockCode { get; set; }
        public ProgramSettings Settings { get; set; }
        public List<WorkoutData> Workouts { get; set; } = new List<WorkoutData>();
        [JsonIgnore] public bool IsFeatured { get; set; }
    }

    public class Catalogue
    {
        public long StartProgramId { get; set; }
        public List<BodyPartData> BodyParts { get; set; } = new List<BodyPartData>();
        public List<ProgramData> Programs { get; set; } = new List<ProgramData>();
        public List<ProgramData> FeaturedPrograms { get; set; } = new List<ProgramData>();

        public static Catalogue Load()
        {
            var folder = Path.GetDirectoryName(typeof(Catalogue).Assembly.Location);
            var path = Path.Combine(string.IsNullOrEmpty(folder) ? AppContext.BaseDirectory : folder, "catalogue.json");
            var catalogue = JsonConvert.DeserializeObject<Catalogue>(File.ReadAllText(path));
            foreach (var part in catalogue.BodyParts)
                foreach (var exercise in part.Exercises)
                    exercise.BodyPartId = part.Id;
            foreach (var program in catalogue.FeaturedPrograms)
                program.IsFeatured = true;
            return catalogue;
        }

        public IEnumerable<ExerciseData> AllExercises => BodyParts.SelectMany(p => p.Exercises);
        public IEnumerable<ProgramData> AllPrograms => Programs.Concat(FeaturedPrograms);
        public ExerciseData Exercise(long id) => AllExercises.FirstOrDefault(e => e.Id == id);
        public ProgramData Program(long id) => AllPrograms.FirstOrDefault(p => p.Id == id);

        // A featured program is the user's only once unlocked.
        bool Usable(UserData user, ProgramData program) => program != null && (!program.IsFeatured || user.UnlockedPrograms.Contains(program.Id));

        static T Copy<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

        static bool Has(EquipmentModel equipment, string needed)
        {
            if (equipment == null || !equipment.IsEquipmentEnabled || needed == null)
                return true;
            switch (needed)
            {
                case "plate": return equipment.IsPlateEnabled;
                case "dumbbell": return equipment.IsDumbbellEnabled;
                case "pully": return equipment.IsPullyEnabled;
                case "chinupbar": return equipment.IsChinUpBarEnabled;
                default: return true;
            }
        }

        // The catalogue exercises a workout lists, each replaced by its alternative (and so on)
        // while the user lacks its equipment, dropped when no alternative fits.
        public List<long> Adapt(IEnumerable<long> exerciseIds, EquipmentModel equipment)
        {
            var adapted = new List<long>();
            foreach (var id in exerciseIds)
            {
                var exercise = Exercise(id);
                for (var hops = 0; exercise != null && !Has(equipment, exercise.Equipment) && hops < 10; hops++)
                    exercise = exercise.AlternativeId.HasValue ? Exercise(exercise.AlternativeId.Value) : null;
                if (exercise != null && Has(equipment, exercise.Equipment) && !adapted.Contains(exercise.Id))
                    adapted.Add(exercise.Id);
            }
            return adapted;
        }

        // An exercise as the user sees it (own or system, with its custom reps and set style); null when unknown.
        public ExerciceModel ExerciseModel(UserData user, long id)
        {
            ExerciceModel model;
            if (user.Exercises.TryGetValue(id, out var own))
                model = Copy(own);
            else
            {
                var e = Exercise(id);
                if (e == null)
                    return null;
                model = new ExerciceModel
                {
                    Id = e.Id, Label = e.Label, BodyPartId = e.BodyPartId, IsSystemExercise = true, IsBodyweight = e.IsBodyweight,
                    IsEasy = e.IsEasy, IsMedium = !e.IsEasy, IsTimeBased = e.IsTimeBased, IsUnilateral = e.IsUnilateral, IsPlate = e.Equipment == "plate",
                    VideoUrl = e.VideoUrl
                };
            }
            model.IsNormalSets = user.IsNormalSet == true;
            if (user.ExerciseSettings.TryGetValue(id, out var settings))
            {
                if (settings.IsCustomReps)
                {
                    model.RepsMinValue = settings.RepsMinValue;
                    model.RepsMaxValue = settings.RepsMaxValue;
                }
                if (settings.IsCustomSets)
                    model.IsNormalSets = settings.IsNormalSets == true;
            }
            return model;
        }

        public bool Knows(UserData user, long exerciseId) => user.Exercises.ContainsKey(exerciseId) || Exercise(exerciseId) != null;

        public List<ExerciceModel> UserExercises(UserData user) =>
            AllExercises.Select(e => e.Id).Concat(user.Exercises.Keys).Select(id => ExerciseModel(user, id)).ToList();

        (ProgramData Program, WorkoutData Workout) FindWorkout(UserData user, long id)
        {
            foreach (var program in AllPrograms.Where(p => Usable(user, p)))
                foreach (var workout in program.Workouts)
                    if (workout.Id == id)
                        return (program, workout);
            return (null, null);
        }

        // A workout (own or from a usable program) with its exercises; null when unknown.
        public WorkoutTemplateModel WorkoutModel(UserData user, long id, EquipmentModel equipment)
        {
            user.WorkoutSettings.TryGetValue(id, out var settings);
            if (user.Workouts.TryGetValue(id, out var own))
                return new WorkoutTemplateModel
                {
                    Id = own.Id, Label = own.Label, WorkoutSettingsModel = settings,
                    Exercises = own.ExerciseIds.Select(x => ExerciseModel(user, x)).Where(x => x != null).ToList()
                };
            var (program, workout) = FindWorkout(user, id);
            if (workout == null)
                return null;
            var exercises = Adapt(workout.Exercises, equipment).Select(x => ExerciseModel(user, x)).ToList();
            exercises.ForEach(x => x.Timer = program.Settings?.Timer);
            return new WorkoutTemplateModel { Id = workout.Id, Label = workout.Label, IsSystemExercise = true, Exercises = exercises, WorkoutSettingsModel = settings };
        }

        // Every workout the user can do: own ones, then those of the programs.
        public List<WorkoutTemplateModel> UserWorkouts(UserData user, EquipmentModel equipment) =>
            user.Workouts.Keys.Concat(AllPrograms.Where(p => Usable(user, p)).SelectMany(p => p.Workouts).Select(w => w.Id)).Distinct()
                .Select(id => WorkoutModel(user, id, equipment)).ToList();

        List<long> WorkoutIds(UserData user, long programId) =>
            user.Groups.TryGetValue(programId, out var group) ? group.WorkoutIds : Program(programId)?.Workouts.Select(w => w.Id).ToList() ?? new List<long>();

        int Required(UserData user, long programId) =>
            user.Groups.TryGetValue(programId, out var group) ? group.RequiredWorkoutToLevelUp : Program(programId)?.RequiredWorkoutToLevelUp ?? 0;

        long? NextProgram(UserData user, long programId)
        {
            var next = user.Groups.TryGetValue(programId, out var group) ? group.NextProgramId : Program(programId)?.NextProgramId;
            return next > 0 && next != programId && (user.Groups.ContainsKey(next.Value) || Usable(user, Program(next.Value))) ? next : null;
        }

        // A program (own or usable catalogue one) with its workouts and the user's progress in it.
        public WorkoutTemplateGroupModel GroupModel(UserData user, long id, EquipmentModel equipment)
        {
            var program = Program(id);
            if (!user.Groups.TryGetValue(id, out var own) && !Usable(user, program))
                return null;
            var required = Required(user, id);
            return new WorkoutTemplateGroupModel
            {
                Id = id,
                ProgramId = id,
                Label = own?.Label ?? program.Label,
                IsFeaturedProgram = own == null && program.IsFeatured,
                WorkoutTemplates = WorkoutIds(user, id).Select(w => WorkoutModel(user, w, equipment)).Where(w => w != null).ToList(),
                NextProgramId = (own != null ? own.NextProgramId : program.NextProgramId) ?? -1,
                RequiredWorkoutToLevelUp = required,
                RemainingToLevelUp = user.ProgramId == id ? user.RemainingToLevelUp : required,
                Level = own == null ? program.Level : null
            };
        }

        void SwitchTo(UserData user, long programId)
        {
            user.ProgramId = programId;
            user.RemainingToLevelUp = Required(user, programId);
            var workouts = WorkoutIds(user, programId);
            if (workouts.Count > 0)
                user.NextWorkoutId = workouts[0];
        }

        // The user's program and next workout; a program that is gone gives way to the start program.
        public GetUserProgramInfoResponseModel ProgramInfo(UserData user)
        {
            var program = GroupModel(user, user.ProgramId, user.Equipment);
            if (program == null || program.WorkoutTemplates.Count == 0)
            {
                SwitchTo(user, StartProgramId);
                program = GroupModel(user, user.ProgramId, user.Equipment);
            }
            var next = WorkoutModel(user, user.NextWorkoutId, user.Equipment);
            if (next == null)
            {
                next = program.WorkoutTemplates[0];
                user.NextWorkoutId = next.Id;
            }
            return new GetUserProgramInfoResponseModel { RecommendedProgram = program, NextWorkoutTemplate = next };
        }

        // The program a workout belongs to: the current one first, then own programs, then the catalogue.
        long? ProgramHolding(UserData user, long workoutId)
        {
            if (WorkoutIds(user, user.ProgramId).Contains(workoutId))
                return user.ProgramId;
            var own = user.Groups.Values.FirstOrDefault(g => g.WorkoutIds.Contains(workoutId));
            if (own != null)
                return own.Id;
            return FindWorkout(user, workoutId).Program?.Id;
        }

        // SaveWorkout / SaveWorkoutV2: the workout is done next, in the program that holds it.
        public bool ChooseNextWorkout(UserData user, long workoutId)
        {
            if (WorkoutModel(user, workoutId, null) == null)
                return false;
            var program = ProgramHolding(user, workoutId);
            if (program.HasValue && program != user.ProgramId)
                SwitchTo(user, program.Value);
            user.NextWorkoutId = workoutId;
            return true;
        }

        // SaveGetWorkoutInfo: the workout is done; its program moves on to the following workout
        // with one workout less before level-up, and at 0 the user moves up to the next program.
        public GetUserProgramInfoResponseModel CompleteWorkout(UserData user, long workoutId)
        {
            if (WorkoutModel(user, workoutId, null) == null)
                throw Api.NotFound("Workout " + workoutId);
            user.Done.Add((DateTime.UtcNow, workoutId));
            var program = ProgramHolding(user, workoutId);
            if (program.HasValue)
            {
                if (program != user.ProgramId)
                    SwitchTo(user, program.Value);
                var workouts = WorkoutIds(user, program.Value);
                user.NextWorkoutId = workouts[(workouts.IndexOf(workoutId) + 1) % workouts.Count];
                if (user.RemainingToLevelUp > 0)
                    user.RemainingToLevelUp--;
                var next = NextProgram(user, program.Value);
                if (user.RemainingToLevelUp == 0 && next.HasValue)
                    SwitchTo(user, next.Value);
            }
            return ProgramInfo(user);
        }

        // After an own workout or program is deleted: the progress no longer points at it.
        public void Repair(UserData user)
        {
            if (GroupModel(user, user.ProgramId, null) == null)
                SwitchTo(user, StartProgramId);
            if (WorkoutModel(user, user.NextWorkoutId, null) == null)
            {
                var workouts = WorkoutIds(user, user.ProgramId);
                if (workouts.Count > 0)
                    user.NextWorkoutId = workouts[0];
                else
                    SwitchTo(user, StartProgramId);
            }
        }

        public void Map(WebApplication app)
        {
            app.Post<StringModel>("GetUserExercise", (user, _) => new GetUserExerciseResponseModel { Exercises = UserExercises(user) });

            app.Post<GetExerciseRequest>("GetExercise", (user, request) => ExerciseModel(user, request.ExerciseId) ?? throw Api.NotFound("Exercise " + request.ExerciseId));

            // Own and program workouts, adapted to the equipment saved in the settings.
            app.Post<object>("GetUserWorkout", (user, _) => new GetUserWorkoutTemplateResponseModel { Workouts = UserWorkouts(user, user.Equipment) });

            app.Post<object>("GetCustomWorkoutsForUser", (user, _) => new GetUserWorkoutTemplateResponseModel
            {
                Workouts = user.Workouts.Keys.Select(id => WorkoutModel(user, id, null)).ToList()
            });

            // Own and program workouts, adapted to the equipment sent.
            app.Post<EquipmentModel>("GetCustomizedUserWorkout", (user, equipment) => new GetUserWorkoutTemplateResponseModel { Workouts = UserWorkouts(user, equipment) });

            app.Post<object>("GetUserWorkoutGroup", (user, _) => new GetUserWorkoutTemplateGroupResponseModel
            {
                WorkoutOrders = user.Groups.Keys.Select(id => GroupModel(user, id, user.Equipment)).ToList()
            });

            // Featured programs; one still locked shows only its label, with Id -1.
            app.Post<object>("GetUserFeaturedProgramGroup", (user, _) => new GetUserWorkoutTemplateGroupResponseModel
            {
                WorkoutOrders = FeaturedPrograms.Select(p => GroupModel(user, p.Id, user.Equipment)
                    ?? new WorkoutTemplateGroupModel { Id = -1, ProgramId = -1, Label = p.Label, IsFeaturedProgram = true, WorkoutTemplates = new List<WorkoutTemplateModel>(), NextProgramId = -1 }).ToList()
            });

            app.Post<FeaturedProgramModel>("IsValidFeatureProgramCodeV2", (user, model) =>
            {
                var program = FeaturedPrograms.FirstOrDefault(p => !string.IsNullOrEmpty(model.UnlockCode) && p.UnlockCode == model.UnlockCode.Trim());
                if (program == null)
                    return new UnlockCodeResponseModel { Status = false, Message = "This code does not unlock a program." };
                return new UnlockCodeResponseModel { Status = true, Message = user.UnlockedPrograms.Add(program.Id) ? program.Label + " is unlocked." : program.Label + " was already unlocked." };
            });

            // The program's reps, sets and set style become the settings of each of its exercises.
            app.Post<WorkoutTemplateGroupModel>("UpdateSettingsForProgram", (user, model) =>
            {
                var program = Program(model.ProgramId);
                if (!Usable(user, program) || program.Settings == null)
                    return Api.Done(false);
                var ids = program.Workouts.SelectMany(w => w.Exercises);
                foreach (var id in ids.Concat(Adapt(ids, user.Equipment)).Distinct())
                {
                    var settings = user.ExerciseSettings.TryGetValue(id, out var old) ? old : new ExerciseSettingsModel { Id = id };
                    settings.IsCustomReps = true;
                    settings.RepsMinValue = program.Settings.RepsMinimum;
                    settings.RepsMaxValue = program.Settings.RepsMaximum;
                    settings.SetCount = program.Settings.SetCount ?? settings.SetCount;
                    if (program.Settings.IsNormalSets.HasValue)
                    {
                        settings.IsCustomSets = true;
                        settings.IsNormalSets = program.Settings.IsNormalSets;
                    }
                    user.ExerciseSettings[id] = settings;
                }
                return Api.Done();
            });

            app.Post<object>("GetUserProgramInfo", (user, _) => ProgramInfo(user));
            app.Post<WorkoutTemplateModel>("SaveWorkout", (user, model) => Api.Done(ChooseNextWorkout(user, model.Id)));
            app.Post<WorkoutTemplateModel>("SaveWorkoutV2", (user, model) => Api.Done(ChooseNextWorkout(user, model.Id)));
            app.Post<WorkoutTemplateModel>("SaveGetWorkoutInfo", (user, model) => CompleteWorkout(user, model.Id));
        }
    }
}

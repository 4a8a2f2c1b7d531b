// Part of the web API stand-in: the user's settings and subscription, and the user's own
// exercises, workouts and programs (create, rename, delete, settings per exercise and workout,
// light sessions, order of the workouts in a program).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using SolmeVelWebApiSharedModel;

namespace SolmeVelServer
{
    public static class UserDataEndpoints
    {
        static int Checked(int? value, int min, int max, string what) =>
            value >= min && value <= max ? value.Value : throw Api.BadRequest($"{what} must be between {min} and {max}.");

        public static void Map(WebApplication app, Store store)
        {
            var catalogue = store.Catalogue;

            // Settings.
            app.Post<SingleIntegerModel>("SetRepsMinimum", (user, m) => { user.RepsMinimum = Checked(m.IntValue, 1, 100, "Reps"); return Api.Done(); });
            app.Post<SingleIntegerModel>("SetRepsMaximum", (user, m) => { user.RepsMaximum = Checked(m.IntValue, 1, 100, "Reps"); return Api.Done(); });
            app.Post<UserInfosModel>("SetUserSetCount", (user, m) => { user.SetCount = m.SetCount == null ? null : Checked(m.SetCount, 1, 99, "Work sets"); return Api.Done(); });
            app.Post<UserInfosModel>("SetCustomWarmups", (user, m) => { user.Warmups = m.WarmupsValue == null ? null : Checked(m.WarmupsValue, 0, 99, "Warm-ups"); return Api.Done(); });
            app.Post<UserInfosModel>("SetUserIncrements", (user, m) =>
            {
                if (m.Min != null && m.Max != null && m.Min.Kg > m.Max.Kg || m.Increments?.Kg < 0)
                    return Api.Done(false);
                user.Increments = m.Increments?.Kg > 0 ? m.Increments : null;
                user.Min = m.Min;
                user.Max = m.Max;
                return Api.Done();
            });
            app.Post<UserInfosModel>("SetUserQuickMode", (user, m) => { user.IsQuickMode = m.IsQuickMode; return Api.Done(); });
            app.Post<UserInfosModel>("SetUserBodyWeight", (user, m) =>
            {
                if (m.BodyWeight == null || m.BodyWeight.Kg <= 0)
                    return Api.Done(false);
                user.BodyWeight = m.BodyWeight;
                return Api.Done();
            });
            app.Post<UserInfosModel>("SetUserMassUnit", (user, m) =>
            {
                var unit = m.MassUnit?.Trim().ToLowerInvariant();
                if (unit == "lbs")
                    unit = "lb";
                if (unit != "kg" && unit != "lb")
                    return Api.Done(false);
                user.MassUnit = unit;
                return Api.Done();
            });
            app.Post<UserInfosModel>("SetUserBackOffSet", (user, m) => { user.IsBackOffSet = m.IsBackOffSet; return Api.Done(); });
            app.Post<UserInfosModel>("SetUserSetStyle", (user, m) => { user.IsNormalSet = m.IsNormalSet; return Api.Done(); });
            app.Post<UserInfosModel>("SetUserCardio", (user, m) => { user.IsCardio = m.IsCardio; return Api.Done(); });
            app.Post<EquipmentModel>("SetUserEquipmentSettings", (user, m) => { user.Equipment = m; return Api.Done(); });
            app.Post<DateTimeModel>("SetUserCreationDate", (user, m) =>
            {
                if (m.Value.Year < 2000 || m.Value > DateTime.UtcNow.AddDays(1))
                    return Api.Done(false);
                user.CreationDate = m.Value;
                return Api.Done();
            });

            // Subscription: only a paid one (granted outside the API) makes a V1 user; what the
            // app reports is recorded.
            app.Post<object>("IsV1User", (user, _) => Api.Done(user.IsPaid));
            app.Post<SubscriptionModel>("SubscriptionDetail", (user, m) =>
            {
                user.Subscriptions.Add((DateTime.UtcNow, m.Email ?? user.Account.Email));
                return Api.Done();
            });
            app.Post<SubscriptionModel>("SubscriptionDetailIfNotExist", (user, m) =>
            {
                if (user.Subscriptions.Count > 0)
                    return Api.Done(false);
                user.Subscriptions.Add((DateTime.UtcNow, m.Email ?? user.Account.Email));
                return Api.Done();
            });

            // Own exercises.
            app.Post<AddUserExerciseModel>("CreateNewExercise", (user, m) =>
            {
                if (string.IsNullOrWhiteSpace(m.ExerciseName))
                    throw Api.BadRequest("An exercise needs a name.");
                var exercise = new ExerciceModel
                {
                    Id = store.NewId(), Label = m.ExerciseName.Trim(), BodyPartId = m.BodyPartId, IsBodyweight = m.IsBodyweight || m.IsTimeBased,
                    IsEasy = m.IsEasy, IsMedium = m.IsMedium, IsUnilateral = m.IsUnilateral, IsTimeBased = m.IsTimeBased
                };
                user.Exercises[exercise.Id] = exercise;
                return catalogue.ExerciseModel(user, exercise.Id);
            });
            app.Post<ExerciceModel>("RenameExercise", (user, m) =>
            {
                if (!user.Exercises.TryGetValue(m.Id, out var own) || string.IsNullOrWhiteSpace(m.Label))
                    return Api.Done(false);
                own.Label = m.Label.Trim();
                return Api.Done();
            });
            app.Post<ExerciceModel>("DeleteExercise", (user, m) =>
            {
                if (!user.Exercises.Remove(m.Id))
                    return Api.Done(false);
                user.ExerciseSettings.Remove(m.Id);
                foreach (var workout in user.Workouts.Values)
                    workout.ExerciseIds.Remove(m.Id);
                Logging.ForgetExercise(user, m.Id);
                return Api.Done();
            });
            // The exercise starts afresh: all its logged sets and session marks go.
            app.Post<ExerciceModel>("ResetExercise", (user, m) =>
            {
                if (!catalogue.Knows(user, m.Id))
                    return Api.Done(false);
                Logging.ForgetExercise(user, m.Id);
                return Api.Done();
            });

            // Settings per exercise; without saved ones, the user's settings.
            app.Post<ExerciseSettingsModel>("GetExerciseSettings", (user, m) =>
            {
                if (user.ExerciseSettings.TryGetValue(m.Id, out var saved))
                    return saved;
                var exercise = catalogue.ExerciseModel(user, m.Id) ?? throw Api.NotFound("Exercise " + m.Id);
                return new ExerciseSettingsModel
                {
                    Id = m.Id, BodyPartId = exercise.BodyPartId, IsUnilateral = exercise.IsUnilateral, IsTimeBased = exercise.IsTimeBased,
                    RepsMinValue = user.RepsMinimum, RepsMaxValue = user.RepsMaximum, IsNormalSets = user.IsNormalSet, IsBackOffSet = user.IsBackOffSet,
                    SetCount = user.SetCount, WarmupsValue = user.Warmups, Increments = user.Increments, Min = user.Min, Max = user.Max
                };
            });
            Func<UserData, ExerciseSettingsModel, object> saveSettings = (user, m) =>
            {
                if (!catalogue.Knows(user, m.Id))
                    return Api.Done(false);
                if (m.Min != null && m.Max != null && m.Min.Kg > m.Max.Kg)
                    return Api.Done(false);
                user.ExerciseSettings[m.Id] = m;
                if (user.Exercises.TryGetValue(m.Id, out var own))
                {
                    own.BodyPartId = m.BodyPartId ?? own.BodyPartId;
                    own.IsUnilateral = m.IsUnilateral;
                    own.IsTimeBased = m.IsTimeBased;
                    own.IsPlate = m.EquipmentId == 3;
                }
                return Api.Done();
            };
            app.Post("AddUpdateExerciseSettings", saveSettings);
            app.Post("AddUpdateUserDefaultExerciseSettings", saveSettings);

            // A finished exercise: whether it was a light session, and the day of its last max challenge.
            app.Post<LightSessionModel>("AddUpdateExerciseUserLightSessionWithBodyPart", (user, m) =>
            {
                if (!catalogue.Knows(user, m.ExerciseId))
                    return Api.Done(false);
                if (m.IsLightSession)
                    Logging.Mark(user.LightSessionsDone, m.ExerciseId, DateTime.UtcNow);
                if (m.MaxChallengeDate.HasValue)
                    user.MaxChallenges[m.ExerciseId] = m.MaxChallengeDate.Value;
                return Api.Done();
            });

            // Own workouts: Id -1 (or 0) creates one, an own workout's Id replaces its label and exercises.
            app.Post<WorkoutTemplateModel>("CreateNewWorkoutTemplate", (user, m) =>
            {
                UserWorkout workout;
                if (m.Id > 0)
                {
                    if (!user.Workouts.TryGetValue(m.Id, out workout))
                        return Api.Done(false);
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(m.Label))
                        throw Api.BadRequest("A workout needs a name.");
                    workout = new UserWorkout { Id = store.NewId() };
                    user.Workouts[workout.Id] = workout;
                }
                if (!string.IsNullOrWhiteSpace(m.Label))
                    workout.Label = m.Label.Trim();
                if (m.Exercises != null)
                    workout.ExerciseIds = m.Exercises.Select(e => e.Id).Where(id => catalogue.Knows(user, id)).Distinct().ToList();
                if (m.WorkoutSettingsModel != null)
                {
                    m.WorkoutSettingsModel.Id = workout.Id;
                    user.WorkoutSettings[workout.Id] = m.WorkoutSettingsModel;
                }
                return Api.Done();
            });
            app.Post<WorkoutTemplateModel>("RenameWorkoutTemplate", (user, m) =>
            {
                if (!user.Workouts.TryGetValue(m.Id, out var own) || string.IsNullOrWhiteSpace(m.Label))
                    return Api.Done(false);
                own.Label = m.Label.Trim();
                return Api.Done();
            });
            app.Post<WorkoutTemplateModel>("DeleteWorkoutTemplateModel", (user, m) =>
            {
                if (!user.Workouts.Remove(m.Id))
                    return Api.Done(false);
                user.WorkoutSettings.Remove(m.Id);
                foreach (var group in user.Groups.Values)
                    group.WorkoutIds.Remove(m.Id);
                catalogue.Repair(user);
                return Api.Done();
            });
            app.Post<WorkoutTemplateSettingsModel>("GetWorkoutSettings", (user, m) =>
                user.WorkoutSettings.TryGetValue(m.Id, out var saved) ? saved
                : new WorkoutTemplateSettingsModel { Id = m.Id, RepsMinValue = user.RepsMinimum, RepsMaxValue = user.RepsMaximum, SetCount = user.SetCount });
            app.Post<WorkoutTemplateSettingsModel>("AddUpdateWorkoutSettings", (user, m) =>
            {
                if (catalogue.WorkoutModel(user, m.Id, null) == null || m.IsCustomReps && m.RepsMinValue > m.RepsMaxValue)
                    return Api.Done(false);
                user.WorkoutSettings[m.Id] = m;
                return Api.Done();
            });

            // Own programs: Id -1 (or 0) creates one, an own program's Id replaces its workouts
            // (in the order sent), label and level-up rule.
            app.Post<WorkoutTemplateGroupModel>("CreateNewWorkoutTemplateOrder", (user, m) =>
            {
                UserGroup group;
                if (m.Id > 0)
                {
                    if (!user.Groups.TryGetValue(m.Id, out group))
                        return Api.Done(false);
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(m.Label))
                        throw Api.BadRequest("A program needs a name.");
                    group = new UserGroup { Id = store.NewId() };
                }
                if (!string.IsNullOrWhiteSpace(m.Label))
                    group.Label = m.Label.Trim();
                if (m.WorkoutTemplates != null)
                    group.WorkoutIds = m.WorkoutTemplates.Select(w => w.Id).Where(id => catalogue.WorkoutModel(user, id, null) != null).Distinct().ToList();
                var next = m.NextProgramId > 0 && m.NextProgramId != group.Id && catalogue.GroupModel(user, m.NextProgramId.Value, null) != null ? m.NextProgramId : null;
                group.NextProgramId = next;
                group.RequiredWorkoutToLevelUp = next.HasValue ? Math.Max(1, m.RequiredWorkoutToLevelUp) : Math.Max(0, m.RequiredWorkoutToLevelUp);
                user.Groups[group.Id] = group;
                if (user.ProgramId == group.Id)
                    user.RemainingToLevelUp = Math.Min(user.RemainingToLevelUp, group.RequiredWorkoutToLevelUp);
                catalogue.Repair(user);
                return Api.Done();
            });
            app.Post<WorkoutTemplateGroupModel>("RenameWorkoutTemplateGroup", (user, m) =>
            {
                if (!user.Groups.TryGetValue(m.Id, out var own) || string.IsNullOrWhiteSpace(m.Label))
                    return Api.Done(false);
                own.Label = m.Label.Trim();
                return Api.Done();
            });
            app.Post<WorkoutTemplateGroupModel>("DeleteWorkoutTemplateGroupModel", (user, m) =>
            {
                if (!user.Groups.Remove(m.Id))
                    return Api.Done(false);
                foreach (var group in user.Groups.Values.Where(g => g.NextProgramId == m.Id))
                    group.NextProgramId = null;
                catalogue.Repair(user);
                return Api.Done();
            });
        }
    }
}

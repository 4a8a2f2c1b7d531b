// Part of the web API stand-in: the recommended sets of an exercise, computed from the user's
// logged sessions and settings. Weights are worked out in the user's mass unit and rounded to
// the increments there.
//   Progress: from the best work set of the last session (the one before it when the last was a
//   deload or light session), aim 2% over its estimated 1RM (Epley): keep the weight and add the
//   reps needed, moving the weight one increment at a time while those reps fall outside the
//   rep range. Bodyweight exercises keep the body weight and add one rep.
//   Deload (not in the WithoutDeload forms): when the last session's best estimated 1RM is over
//   2% below the session before it (and the last was not itself a deload or light session):
//   90% of the last weight for the last reps, half the work sets (or rest-pause sets).
//   Light session (LightSessionDays over 9): 1% lighter per day away, at most 30%, last reps.
//   New exercise: a quarter of the body weight (10 kg / 20 lb when unknown) for the top of the
//   rep range; for a bodyweight exercise, the body weight for the middle of the range.
//   Sets: the exercise's, else the workout's, else the user's set count (3), one less in quick
//   mode; rest-pause forms do one set plus (sets - 1) rest-pause sets of a third of the reps. An
//   exercise's own custom set style goes before the form asked: normal or rest-pause, or pyramid.
//   Warm-ups: 2 (1 for bodyweight, at most 1 in quick mode) from 50% to 80% of the weight.
//   Max challenge: after 4 sessions since the last challenge.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using SolmeVelWebApiSharedModel;

namespace SolmeVelServer
{
    public static class Recommendations
    {
        public static decimal Epley(decimal weight, int reps) => weight * (1 + reps / 30m);

        // Whether session i was a deload or light one: the first session after one was given,
        // or one the app reported as light when it finished.
        static bool WasEasy(UserData user, long exerciseId, List<Session> sessions, int i)
        {
            var after = i > 0 ? sessions[i - 1].End : DateTime.MinValue;
            var before = i + 1 < sessions.Count ? sessions[i + 1].Start : DateTime.MaxValue;
            return user.EasySessionsGiven.TryGetValue(exerciseId, out var given) && given.Any(g => g > after && g <= sessions[i].Start)
                || user.LightSessionsDone.TryGetValue(exerciseId, out var light) && light.Any(l => l >= sessions[i].Start && l < before);
        }

        public static RecommendationModel Recommend(Catalogue catalogue, UserData user, GetRecommendationForExerciseModel request, bool restPause, bool withDeload)
        {
            var exercise = catalogue.ExerciseModel(user, request.ExerciseId) ?? throw Api.NotFound("Exercise " + request.ExerciseId);
            var lb = user.InPounds;
            decimal InUnit(MultiUnityWeight w) => w == null ? 0 : lb ? w.Lb : w.Kg;
            MultiUnityWeight Weight(decimal value) => new MultiUnityWeight(value, lb ? WeightUnities.lb : WeightUnities.kg);

            // Settings: the user's, then the workout's, then the exercise's own.
            int repsMin = user.RepsMinimum, repsMax = user.RepsMaximum, sets = user.SetCount ?? 3;
            var warmups = user.Warmups;
            var increments = user.Increments;
            var min = user.Min;
            var max = user.Max;
            var backOff = user.IsBackOffSet == true;
            var pyramid = user.IsNormalSet == null;
            if (request.WorkoutId.HasValue && user.WorkoutSettings.TryGetValue(request.WorkoutId.Value, out var workout))
            {
                if (workout.IsCustomReps)
                    (repsMin, repsMax) = (workout.RepsMinValue, workout.RepsMaxValue);
                if (workout.IsCustomWorkSets && workout.SetCount.HasValue)
                    sets = workout.SetCount.Value;
                backOff = workout.IsBackOffSet ?? backOff;
            }
            if (user.ExerciseSettings.TryGetValue(exercise.Id, out var own))
            {
                if (own.IsCustomReps)
                    (repsMin, repsMax) = (own.RepsMinValue, own.RepsMaxValue);
                sets = own.SetCount ?? sets;
                if (own.IsCustomWarmups)
                    warmups = own.WarmupsValue;
                if (own.IsCustomIncrements)
                    (increments, min, max) = (own.Increments ?? increments, own.Min ?? min, own.Max ?? max);
                if (own.IsCustomSets)
                    (pyramid, restPause) = (own.IsNormalSets == null, own.IsNormalSets.HasValue ? !own.IsNormalSets.Value : restPause);
                backOff = own.IsBackOffSet ?? backOff;
            }
            repsMin = Math.Max(1, repsMin);
            repsMax = Math.Max(repsMin, repsMax);
            var quick = request.IsQuickMode || user.IsQuickMode;
            sets = Math.Max(1, quick ? Math.Max(2, sets - 1) : sets);
            var step = increments != null && InUnit(increments) > 0 ? InUnit(increments) : lb ? 5m : 2.5m;
            decimal Round(decimal value)
            {
                var rounded = Math.Round(value / step, MidpointRounding.AwayFromZero) * step;
                if (min != null && rounded < InUnit(min))
                    rounded = InUnit(min);
                if (max != null && InUnit(max) > 0 && rounded > InUnit(max))
                    rounded = InUnit(max);
                return Math.Max(rounded, step);
            }
            var bodyWeight = InUnit(user.BodyWeight);

            var reco = new RecommendationModel
            {
                IsNormalSets = !restPause, IsBodyweight = exercise.IsBodyweight, IsEasy = exercise.IsEasy, IsPyramid = pyramid && !exercise.IsBodyweight,
                Increments = Weight(step), Min = min, Max = max, WarmUpsList = new List<WarmUps>()
            };
            decimal weight;
            int reps;
            var sessions = Logging.Sessions(user, exercise.Id);
            if (sessions.Count == 0)
            {
                weight = exercise.IsBodyweight ? bodyWeight : Round(bodyWeight > 0 ? bodyWeight / 4 : lb ? 20m : 10m);
                reps = exercise.IsBodyweight ? (repsMin + repsMax) / 2 : repsMax;
            }
            else
            {
                var last = sessions[sessions.Count - 1];
                var lastEasy = WasEasy(user, exercise.Id, sessions, sessions.Count - 1);
                var previous = sessions.Count > 1 ? sessions[sessions.Count - 2] : null;
                reco.LastLogDate = last.End;
                reco.FirstWorkSetWeight = new MultiUnityWeight { Kg = last.FirstWorkSet.Kg, Lb = last.FirstWorkSet.Lb };
                reco.FirstWorkSetReps = last.FirstWorkSet.Reps;
                if (previous != null && previous.Best > 0)
                    reco.OneRMPercentage = Math.Round((last.Best - previous.Best) / previous.Best, 4);
                var best = (lastEasy && previous != null ? previous : last).BestSet;
                var bestWeight = lb ? best.Lb : best.Kg;
                if (exercise.IsBodyweight)
                    (weight, reps) = (bodyWeight > 0 ? bodyWeight : bestWeight, best.Reps + 1);
                else
                {
                    var target = Epley(bestWeight, best.Reps) * 1.02m;
                    int RepsAt(decimal w) => (int)Math.Min(1000, Math.Ceiling(30 * (target / w - 1) - 0.0001m));
                    weight = Round(bestWeight);
                    reps = RepsAt(weight);
                    for (var i = 0; i < 100 && reps > repsMax && Round(weight + step) > weight; i++)
                        reps = RepsAt(weight = Round(weight + step));
                    for (var i = 0; i < 100 && reps < repsMin && Round(weight - step) < weight; i++)
                        reps = RepsAt(weight = Round(weight - step));
                    reps = Math.Clamp(reps, repsMin, repsMax);
                }
                var lastBest = last.BestSet;
                if (request.LightSessionDays > 9)
                {
                    var cut = Math.Min(0.3m, request.LightSessionDays.Value / 100m);
                    reps = exercise.IsBodyweight ? Math.Max(1, (int)Math.Floor(lastBest.Reps * (1 - cut))) : lastBest.Reps;
                    if (!exercise.IsBodyweight)
                        weight = Round((lb ? lastBest.Lb : lastBest.Kg) * (1 - cut));
                    reco.IsLightSession = true;
                    Logging.Mark(user.EasySessionsGiven, exercise.Id, DateTime.UtcNow);
                }
                else if (withDeload && previous != null && !lastEasy && last.Best < previous.Best * 0.98m)
                {
                    reps = exercise.IsBodyweight ? Math.Max(1, (int)Math.Ceiling(lastBest.Reps * 0.9m)) : lastBest.Reps;
                    if (!exercise.IsBodyweight)
                        weight = Round((lb ? lastBest.Lb : lastBest.Kg) * 0.9m);
                    reco.IsDeload = true;
                    Logging.Mark(user.EasySessionsGiven, exercise.Id, DateTime.UtcNow);
                }
                else
                {
                    var since = user.MaxChallenges.TryGetValue(exercise.Id, out var challenge) ? challenge : DateTime.MinValue;
                    reco.IsMaxChallenge = sessions.Count(s => s.Start > since) >= 4;
                }
            }

            reco.Weight = Weight(weight);
            reco.Reps = Math.Max(1, reps);
            if (restPause)
            {
                reco.Series = 1;
                reco.NbPauses = Math.Max(1, sets - 1);
                reco.NbRepsPauses = reco.Reps <= 5 ? (int)Math.Ceiling(reco.Reps / 3m) : reco.Reps / 3;
                if (reco.IsDeload)
                    reco.NbPauses /= 2;
            }
            else
            {
                reco.Series = reco.IsDeload ? Math.Max(1, sets / 2) : sets;
                if (backOff && reco.Series >= 2 && !exercise.IsBodyweight)
                    reco.BackOffSetWeight = Weight(Round(weight * 0.8m));
            }
            var count = warmups ?? (exercise.IsBodyweight ? 1 : 2);
            if (quick)
                count = Math.Min(count, 1);
            for (var i = 0; i < count && weight > 0; i++)
            {
                var share = count == 1 ? 0.5m : 0.5m + 0.3m * i / (count - 1);
                var repShare = count == 1 ? 0.5m : 0.75m - 0.35m * i / (count - 1);
                reco.WarmUpsList.Add(new WarmUps
                {
                    WarmUpWeightSet = Weight(exercise.IsBodyweight ? weight : Round(weight * share)),
                    WarmUpReps = Math.Max(1, (int)Math.Ceiling(reco.Reps * repShare))
                });
            }
            return reco;
        }

        public static void Map(WebApplication app, Store store)
        {
            foreach (var (name, restPause, deload) in new[]
            {
                ("GetRecommendationNormalRIRForExercise", false, true),
                ("GetRecommendationNormalRIRForExerciseWithoutDeload", false, false),
                ("GetRecommendationRestPauseRIRForExercise", true, true),
                ("GetRecommendationRestPauseRIRForExerciseWithoutDeload", true, false)
            })
                app.Post<GetRecommendationForExerciseModel>(name, (user, request) => Recommend(store.Catalogue, user, request, restPause, deload));
        }
    }
}

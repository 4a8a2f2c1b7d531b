// Part of the web API stand-in: logged sets (add, edit, delete), the history of an exercise,
// its estimated one-rep max, and the user's statistics. A session of an exercise is its sets of
// one day (the user's day, from the time zone the app sends); a workout log is everything of
// one day, its id the day as yyyyMMdd.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using SolmeVelWebApiSharedModel;

namespace SolmeVelServer
{
    public class Session
    {
        public DateTime Day;
        public List<LoggedSet> Sets;
        public DateTime Start => Sets[0].LogDate;
        public DateTime End => Sets[Sets.Count - 1].LogDate;
        // The work sets (all sets when only warm-ups were logged).
        public List<LoggedSet> WorkSets => Sets.Any(s => !s.IsWarmups) ? Sets.Where(s => !s.IsWarmups).ToList() : Sets;
        public LoggedSet FirstWorkSet => WorkSets[0];
        public LoggedSet BestSet => WorkSets.OrderByDescending(s => s.OneRM).First();
        public decimal Best => BestSet.OneRM;
    }

    public static class Logging
    {
        public static MultiUnityWeight Kg(decimal kg) => new MultiUnityWeight(Math.Round(kg, 2), WeightUnities.kg);

        static long LogId(DateTime day) => day.Year * 10000 + day.Month * 100 + day.Day;

        public static void Mark(Dictionary<long, List<DateTime>> marks, long exerciseId, DateTime at)
        {
            if (!marks.TryGetValue(exerciseId, out var list))
                marks[exerciseId] = list = new List<DateTime>();
            list.Add(at);
        }

        public static void ForgetExercise(UserData user, long exerciseId)
        {
            user.Sets.RemoveAll(s => s.ExerciseId == exerciseId);
            user.EasySessionsGiven.Remove(exerciseId);
            user.LightSessionsDone.Remove(exerciseId);
            user.MaxChallenges.Remove(exerciseId);
        }

        // The exercise's sessions, oldest first.
        public static List<Session> Sessions(UserData user, long exerciseId) =>
            user.Sets.Where(s => s.ExerciseId == exerciseId).OrderBy(s => s.LogDate).ThenBy(s => s.Id)
                .GroupBy(s => user.Day(s.LogDate)).Select(g => new Session { Day = g.Key, Sets = g.ToList() }).ToList();

        // Now, unless the app sent a real date (not the default one, not in the future).
        static DateTime When(DateTime logDate) => logDate.Year < 2000 || logDate > DateTime.UtcNow.AddMinutes(5) ? DateTime.UtcNow : logDate;

        static LoggedSet NewSet(Store store, UserData user, WorkoutLogSerieModel model, DateTime when)
        {
            var exerciseId = model.Exercice?.Id ?? 0;
            if (!store.Catalogue.Knows(user, exerciseId) || model.Reps < 0)
                return null;
            var weight = model.Weight ?? user.BodyWeight ?? new MultiUnityWeight(0, WeightUnities.kg);
            if (weight.Kg < 0 || weight.Lb < 0)
                return null;
            var kg = weight.Kg > 0 || weight.Lb <= 0 ? weight.Kg : Math.Round(weight.Lb / MultiUnityWeight.LbPerKg, 2);
            var lb = weight.Lb > 0 || weight.Kg <= 0 ? weight.Lb : Math.Round(weight.Kg * MultiUnityWeight.LbPerKg, 2);
            return new LoggedSet { Id = store.NewId(), ExerciseId = exerciseId, LogDate = when, Reps = model.Reps, Kg = kg, Lb = lb, IsWarmups = model.IsWarmups, RIR = model.RIR };
        }

        // Sets sent together keep their order: those without a date are a millisecond apart.
        static BooleanModel Add(Store store, UserData user, IList<WorkoutLogSerieModel> models)
        {
            var now = DateTime.UtcNow;
            var sets = models.Select((m, i) => NewSet(store, user, m, m.LogDate.Year < 2000 ? now.AddMilliseconds(i) : When(m.LogDate))).ToList();
            if (sets.Count == 0 || sets.Contains(null))
                return Api.Done(false);
            user.Sets.AddRange(sets);
            return Api.Done();
        }

        public static WorkoutLogSerieModel Model(Catalogue catalogue, UserData user, LoggedSet set) => new WorkoutLogSerieModel
        {
            Id = set.Id, Exercice = catalogue.ExerciseModel(user, set.ExerciseId) ?? new ExerciceModel { Id = set.ExerciseId }, UserId = user.Account.Email,
            LogDate = set.LogDate, Reps = set.Reps, Weight = new MultiUnityWeight { Kg = set.Kg, Lb = set.Lb }, IsWarmups = set.IsWarmups, RIR = set.RIR
        };

        // Days with a logged set or a workout marked done.
        static SortedSet<DateTime> WorkoutDays(UserData user) =>
            new SortedSet<DateTime>(user.Sets.Select(s => user.Day(s.LogDate)).Concat(user.Done.Select(d => user.Day(d.Date))));

        static DateTime WeekStart(DateTime day) => day.AddDays(-(((int)day.DayOfWeek + 6) % 7));

        // The user's statistics: for the last 3 weeks with work sets (newest first), the average
        // over the exercises done of their best estimated 1RM and the number of work sets; counts
        // of workout days, streak, lifetime weight lifted, and the program info.
        public static GetUserWorkoutLogAverageResponse Statistics(Catalogue catalogue, UserData user)
        {
            var weeks = user.Sets.Where(s => !s.IsWarmups).GroupBy(s => WeekStart(user.Day(s.LogDate))).OrderByDescending(g => g.Key).Take(3).ToList();
            var days = WorkoutDays(user);
            var response = Totals(catalogue, user, user.Sets, days.Count);
            response.Averages = weeks.Select(g => new OneRMAverage
            {
                Date = g.Max(s => s.LogDate),
                Average = Kg(g.GroupBy(s => s.ExerciseId).Average(e => e.Max(s => s.OneRM))),
                Worksets = g.Count()
            }).ToList();
            response.Sets = weeks.Select(g => g.Count()).ToList();
            response.SetsDate = response.Averages.Select(a => a.Date).ToList();
            response.AverageExercises = weeks.SelectMany(g => g.Select(s => s.ExerciseId)).Distinct().Select(id => catalogue.ExerciseModel(user, id)).Where(e => e != null).ToList();
            response.LastMonthWorkoutCount = days.Count(d => d > user.Today.AddDays(-30));
            var dates = user.Sets.Select(s => s.LogDate).Concat(user.Done.Select(d => d.Date)).ToList();
            response.LastWorkoutDate = dates.Count > 0 ? dates.Max() : (DateTime?)null;
            // Consecutive workout days up to today or yesterday.
            var streak = 0;
            if (days.Count > 0 && days.Max >= user.Today.AddDays(-1))
                for (var day = days.Max; days.Contains(day); day = day.AddDays(-1))
                    streak++;
            response.LastConsecutiveWorkoutDays = streak;
            return response;
        }

        static GetUserWorkoutLogAverageResponse Totals(Catalogue catalogue, UserData user, IEnumerable<LoggedSet> sets, int workouts)
        {
            var all = user.Sets.Select(s => s.ExerciseId).Distinct().Select(id => catalogue.ExerciseModel(user, id)).Where(e => e != null).OrderBy(e => e.Label).ToList();
            return new GetUserWorkoutLogAverageResponse
            {
                AllExercises = all,
                ExerciseCount = all.Count,
                WorkoutCount = workouts,
                HistoryExerciseModel = new HistoryExerciseModel { TotalWeight = Kg(sets.Sum(s => s.Kg * s.Reps)), TotalWorkoutCompleted = workouts },
                GetUserProgramInfoResponseModel = catalogue.ProgramInfo(user)
            };
        }

        // One exercise's statistics: its sessions within the period (the last 3 sessions for a
        // zero period), newest first, each with its best estimated 1RM and number of work sets.
        static GetUserWorkoutLogAverageResponse ExerciseStatistics(Catalogue catalogue, UserData user, GetUserWorkoutLogAverageForExerciseRequest request)
        {
            var exercise = catalogue.ExerciseModel(user, request.ExerciseId) ?? throw Api.NotFound("Exercise " + request.ExerciseId);
            var sessions = Sessions(user, request.ExerciseId);
            var chosen = ((int)request.PeriodSinceToday.TotalDays <= 0
                ? sessions.Skip(Math.Max(0, sessions.Count - 3))
                : sessions.Where(s => s.Day > user.Today.AddDays(-(int)request.PeriodSinceToday.TotalDays))).Reverse().ToList();
            var response = Totals(catalogue, user, chosen.SelectMany(s => s.Sets), sessions.Count);
            response.Averages = chosen.Select(s => new OneRMAverage { Date = s.End, Average = Kg(s.Best), Worksets = s.WorkSets.Count }).ToList();
            response.Sets = chosen.Select(s => s.WorkSets.Count).ToList();
            response.SetsDate = chosen.Select(s => s.End).ToList();
            response.AverageExercises = new List<ExerciceModel> { exercise };
            response.LastWorkoutDate = sessions.Count > 0 ? sessions[sessions.Count - 1].End : (DateTime?)null;
            return response;
        }

        public static void Map(WebApplication app, Store store)
        {
            var catalogue = store.Catalogue;

            app.Post<WorkoutLogSerieModel>("AddWorkoutLogSerie", (user, m) => Add(store, user, new[] { m }));
            app.Post<List<WorkoutLogSerieModel>>("AddWorkoutLogSerieList", (user, m) => Add(store, user, m));
            // The first sets of a new exercise: up to four weight and reps pairs, as work sets.
            app.Post<NewExerciceLogModel>("AddNewExerciseLogWithMoreSet", (user, m) =>
            {
                var pairs = new[] { (m.Weight1, m.Reps1), (m.Weight2, m.Reps2), (m.Weight3, m.Reps3), (m.Weight4, m.Reps4) };
                var sets = pairs.Where(p => int.TryParse(p.Item2?.Trim(), out _))
                    .Select(p => new WorkoutLogSerieModel { Exercice = new ExerciceModel { Id = m.ExerciseId }, Weight = p.Item1, Reps = int.Parse(p.Item2.Trim()) }).ToList();
                return Add(store, user, sets);
            });
            app.Post<WorkoutLogSerieModel>("EditWorkoutLogSeries", (user, m) =>
            {
                var set = user.Sets.FirstOrDefault(s => s.Id == m.Id);
                if (set == null || m.Reps < 0 || m.Weight != null && (m.Weight.Kg < 0 || m.Weight.Lb < 0))
                    return Api.Done(false);
                set.Reps = m.Reps;
                if (m.Weight != null)
                {
                    var edited = NewSet(store, user, new WorkoutLogSerieModel { Exercice = new ExerciceModel { Id = set.ExerciseId }, Weight = m.Weight }, set.LogDate);
                    set.Kg = edited.Kg;
                    set.Lb = edited.Lb;
                }
                return Api.Done();
            });
            app.Post<WorkoutLogSerieModel>("DeleteWorkoutLogSeries", (user, m) => Api.Done(user.Sets.RemoveAll(s => s.Id == m.Id) > 0));
            app.Post<DeleteWorkoutLogExerciseModel>("DeleteWorkoutLog", (user, m) =>
            {
                var removed = user.Sets.RemoveAll(s => LogId(user.Day(s.LogDate)) == m.WorkoutLogId) + user.Done.RemoveAll(d => LogId(user.Day(d.Date)) == m.WorkoutLogId);
                return Api.Done(removed > 0);
            });
            app.Post<DeleteWorkoutLogExerciseModel>("DeleteUserWorkoutLogExercise", (user, m) =>
                Api.Done(user.Sets.RemoveAll(s => LogId(user.Day(s.LogDate)) == m.WorkoutLogId && s.ExerciseId == m.WorkoutLogExerciseId) > 0));

            // The exercise's sessions, newest first, each with its workout log's id and its sets in
            // the order logged.
            app.Post<ExerciceModel>("GetLastExerciseHistory", (user, m) =>
            {
                if (!catalogue.Knows(user, m.Id))
                    throw Api.NotFound("Exercise " + m.Id);
                return Sessions(user, m.Id).AsEnumerable().Reverse().Select(s => new HistoryModel
                {
                    WorkoutLogId = LogId(s.Day),
                    Exercises = new List<HistoryExerciseModel>
                    {
                        new HistoryExerciseModel { Sets = s.Sets.Select(x => Model(catalogue, user, x)).ToList(), TotalWeight = Kg(s.Sets.Sum(x => x.Kg * x.Reps)) }
                    }
                }).ToList();
            });

            app.Post<ExerciceModel>("IsNewExerciseWithSessionInfo", (user, m) =>
            {
                if (!catalogue.Knows(user, m.Id))
                    throw Api.NotFound("Exercise " + m.Id);
                var sets = user.Sets.Where(s => s.ExerciseId == m.Id).ToList();
                return new NewExerciseModel { IsNewExercise = sets.Count == 0, LastLogDate = sets.Count > 0 ? sets.Max(s => s.LogDate) : (DateTime?)null };
            });

            // The estimated 1RM (Epley: weight x (1 + reps / 30), best work set) of the last 3 sessions, newest first.
            app.Post<GetOneRMforExerciseModel>("GetOneRMForExercise", (user, m) =>
            {
                if (!catalogue.Knows(user, m.ExerciseId))
                    throw Api.NotFound("Exercise " + m.ExerciseId);
                var sessions = Sessions(user, m.ExerciseId);
                var last = sessions.Count > 0 ? sessions[sessions.Count - 1].End : (DateTime?)null;
                return sessions.AsEnumerable().Reverse().Take(3)
                    .Select(s => new OneRMModel { ExerciseId = m.ExerciseId, OneRMDate = s.End, OneRM = Kg(s.Best), LastLogDate = last }).ToList();
            });

            // The statistics; the calls that send a time zone set the user's day boundaries.
            Func<UserData, TimeZoneInfoModel, object> zoned = (user, zone) =>
            {
                if (Math.Abs(zone.UtcOffsetMinutes) <= 14 * 60)
                    user.UtcOffsetMinutes = zone.UtcOffsetMinutes;
                return Statistics(catalogue, user);
            };
            app.Post("GetUserWorkoutLogAverageWithSets", zoned);
            app.Post("GetUserWorkoutProgramTimeZoneInfo", zoned);
            app.Post<object>("GetLogAverageWithSets", (user, _) => Statistics(catalogue, user));
            app.Post<object>("GetUserWorkoutLogAverageWithUserStats", (user, _) => Statistics(catalogue, user));
            app.Post<GetUserWorkoutLogAverageForExerciseRequest>("GetUserWorkoutLogAverageForExercise", (user, m) => ExerciseStatistics(catalogue, user, m));
            app.Post<GetUserWorkoutLogAverageForExerciseRequest>("GetUserWorkoutLogAverageForExerciseForPeriod", (user, m) => ExerciseStatistics(catalogue, user, m));
        }
    }
}

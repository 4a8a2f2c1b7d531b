// Part of the web API stand-in: what it keeps in memory (the accounts, the catalogue, and for each
// signed-in user the settings, own exercises, workouts and programs, program progress and logged
// sets) and the one helper every app endpoint goes through: it reads the bearer token, finds the
// user's data and reads and writes the JSON with Newtonsoft.Json, as the app's client does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using SolmeVelWebApiSharedModel;

namespace SolmeVelServer
{
    public class LoggedSet
    {
        public long Id;
        public long ExerciseId;
        public DateTime LogDate;
        public int Reps;
        public decimal Kg;
        public decimal Lb;
        public bool IsWarmups;
        public int? RIR;
        public decimal OneRM => Recommendations.Epley(Kg, Reps);
    }

    public class UserWorkout
    {
        public long Id;
        public string Label;
        public List<long> ExerciseIds = new List<long>();
    }

    public class UserGroup
    {
        public long Id;
        public string Label;
        public List<long> WorkoutIds = new List<long>();
        public long? NextProgramId;
        public int RequiredWorkoutToLevelUp;
    }

    // Everything the stand-in keeps for one account.
    public class UserData
    {
        public Account Account;

        // Settings (SetRepsMinimum, SetUser*, ...).
        public int RepsMinimum = 5;
        public int RepsMaximum = 12;
        public int? SetCount;
        public int? Warmups;
        public MultiUnityWeight Increments, Min, Max, BodyWeight;
        public string MassUnit = "kg";
        public bool? IsNormalSet = false;
        public bool? IsBackOffSet;
        public bool IsQuickMode;
        public bool IsCardio;
        // As the app's settings start: no filter, all the equipment.
        public EquipmentModel Equipment = new EquipmentModel { IsChinUpBarEnabled = true, IsPullyEnabled = true, IsPlateEnabled = true, IsDumbbellEnabled = true };
        public DateTime CreationDate;
        public int UtcOffsetMinutes;
        public bool IsPaid;
        public List<(DateTime At, string Email)> Subscriptions = new List<(DateTime, string)>();

        // The user's own exercises, workouts and programs, and settings per exercise and workout.
        public Dictionary<long, ExerciceModel> Exercises = new Dictionary<long, ExerciceModel>();
        public Dictionary<long, ExerciseSettingsModel> ExerciseSettings = new Dictionary<long, ExerciseSettingsModel>();
        public Dictionary<long, UserWorkout> Workouts = new Dictionary<long, UserWorkout>();
        public Dictionary<long, WorkoutTemplateSettingsModel> WorkoutSettings = new Dictionary<long, WorkoutTemplateSettingsModel>();
        public Dictionary<long, UserGroup> Groups = new Dictionary<long, UserGroup>();
        public HashSet<long> UnlockedPrograms = new HashSet<long>();

        // Program progress.
        public long ProgramId;
        public long NextWorkoutId;
        public int RemainingToLevelUp;

        // Logs: sets, workouts marked done, and per exercise the times a deload or light session
        // was given and the last max challenge.
        public List<LoggedSet> Sets = new List<LoggedSet>();
        public List<(DateTime Date, long WorkoutId)> Done = new List<(DateTime, long)>();
        public Dictionary<long, List<DateTime>> EasySessionsGiven = new Dictionary<long, List<DateTime>>();
        public Dictionary<long, List<DateTime>> LightSessionsDone = new Dictionary<long, List<DateTime>>();
        public Dictionary<long, DateTime> MaxChallenges = new Dictionary<long, DateTime>();

        public bool InPounds => MassUnit == "lb";
        // The day a time falls on for the user (the offset comes from the app's time zone calls).
        public DateTime Day(DateTime utc) => utc.AddMinutes(UtcOffsetMinutes).Date;
        public DateTime Today => Day(DateTime.UtcNow);
    }

    public class Store
    {
        readonly ConcurrentDictionary<string, UserData> users = new ConcurrentDictionary<string, UserData>(StringComparer.OrdinalIgnoreCase);
        long lastId = 100000;

        public Accounts Accounts { get; } = new Accounts();
        public Catalogue Catalogue { get; }

        public Store(Catalogue catalogue)
        {
            Catalogue = catalogue;
        }

        // Ids for what users create (exercises, workouts, programs, sets); the catalogue's are lower.
        public long NewId() => Interlocked.Increment(ref lastId);

        public UserData UserFor(Account account) => users.GetOrAdd(account.Email, _ =>
        {
            var program = Catalogue.Program(Catalogue.StartProgramId);
            return new UserData
            {
                Account = account,
                CreationDate = account.CreationDate,
                ProgramId = program.Id,
                NextWorkoutId = program.Workouts[0].Id,
                RemainingToLevelUp = program.RequiredWorkoutToLevelUp
            };
        });

        // For tests only: the account now holds a paid subscription. No endpoint does this.
        public void GrantPaidSubscription(string email)
        {
            var user = UserFor(Accounts.Find(email) ?? throw new ArgumentException("No account for " + email));
            lock (user)
                user.IsPaid = true;
        }
    }

    public class ApiException : Exception
    {
        public int Status { get; }

        public ApiException(int status, string message) : base(message)
        {
            Status = status;
        }
    }

    public static class Api
    {
        public static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static BooleanModel Done(bool result = true) => new BooleanModel { Result = result };
        public static ApiException NotFound(string what) => new ApiException(StatusCodes.Status404NotFound, what + " not found");
        public static ApiException BadRequest(string why) => new ApiException(StatusCodes.Status400BadRequest, why);

        // POST /api/<name>: 401 without a valid bearer token; otherwise the body is read as
        // TRequest and the handler runs on the signed-in user's data, one call at a time per user.
        public static void Post<TRequest>(this WebApplication app, string name, Func<UserData, TRequest, object> handle)
        {
            app.MapPost("/api/" + name, async context =>
            {
                var store = context.RequestServices.GetRequiredService<Store>();
                var header = context.Request.Headers.Authorization.ToString();
                var account = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? store.Accounts.ByToken(header.Substring(7).Trim()) : null;
                if (account == null)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                object answer;
                try
                {
                    var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                    TRequest request;
                    try
                    {
                        request = JsonConvert.DeserializeObject<TRequest>(string.IsNullOrWhiteSpace(body) ? "{}" : body, Json);
                    }
                    catch (JsonException e)
                    {
                        throw BadRequest(e.Message);
                    }
                    if (request == null)
                        throw BadRequest("A body is needed.");
                    var user = store.UserFor(account);
                    lock (user)
                        answer = handle(user, request);
                }
                catch (ApiException e)
                {
                    context.Response.StatusCode = e.Status;
                    await context.Response.WriteAsync(e.Message);
                    return;
                }
                context.Response.ContentType = "application/json; charset=utf-8";
                await context.Response.WriteAsync(JsonConvert.SerializeObject(answer, Json));
            });
        }
    }
}

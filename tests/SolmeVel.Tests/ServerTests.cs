// The web API stand-in's rules, called over HTTP as the app's REST client calls them: JSON
// written with Newtonsoft.Json, posted to api/<Name> with the bearer token from sign-in.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using SolmeVelServer;
using SolmeVelWebApiSharedModel;
using SolmeVelWebApiSharedModel.UserAccounts;
using Xunit;

namespace SolmeVel.Tests
{
    /// <summary>
    /// Each test gets its own server on a free loopback port and its own HttpClient, and tears both
    /// down in Dispose, so no user, token or logged set carries over between tests.
    /// </summary>
    public sealed class ServerTests : IDisposable
    {
        /// <summary>
        /// Built by StubServer.Build and started in the constructor; tests reach its services, such
        /// as Store, through server.Services.
        /// </summary>
        readonly WebApplication server;
        /// <summary>
        /// Base address ending in "/api/", to which Send appends the call name, e.g.
        /// "UserAccounts/Register".
        /// </summary>
        readonly string api;
        readonly HttpClient http = new HttpClient();

        public ServerTests()
        {
            // Port 0 lets the operating system pick a free port. The listener is stopped before
            // the server starts so that the server can bind that same port through "--urls".
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();
            api = url + "/api/";
            server = StubServer.Build(new[] { "--urls", url });
            // Blocks until the server listens, so the first request of a test cannot arrive before
            // it is up.
            server.StartAsync().GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            // The client is disposed before the server, so no request is still in flight while the
            // server shuts down.
            http.Dispose();
            server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Registers a new account and returns the bearer token from the sign-in result. The
        /// default email is the one that the first test passes to SubscriptionDetail and
        /// GrantPaidSubscription.
        /// </summary>
        string SignUp(string email = "ana@example.com")
        {
            var register = new RegisterModel { EmailAddress = email, Password = "secret1", Firstname = "Ana" };
            // Register is called without a token because no user exists yet.
            var answer = Send(null, "UserAccounts/Register", register).Content.ReadAsStringAsync().Result;
            return JsonConvert.DeserializeObject<WebApiResult<LoginSuccessResult>>(answer).Result.access_token;
        }

        /// <summary>
        /// Posts body as JSON to api/&lt;name&gt;, adding the bearer header only when token is not
        /// null. The status is not checked here, so tests can assert refusals such as 401 directly.
        /// </summary>
        HttpResponseMessage Send(string token, string name, object body)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, api + name)
            {
                Content = new StringContent(body == null ? "{}" : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return http.SendAsync(request).Result;
        }

        /// <summary>
        /// Like Send, but fails the test on any non-success status, e.g. "IsV1User: 401", before
        /// reading the JSON answer as T.
        /// </summary>
        T Call<T>(string token, string name, object body = null)
        {
            var response = Send(token, name, body);
            Assert.True(response.IsSuccessStatusCode, $"{name}: {(int)response.StatusCode}");
            return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// For calls whose answer is a BooleanModel, returns its Result.
        /// </summary>
        bool Do(string token, string name, object body = null) => Call<BooleanModel>(token, name, body).Result;

        /// <summary>
        /// Builds one logged set for an exercise id. With daysAgo left at 0, LogDate keeps its
        /// default value; otherwise the set is dated that many days before now (UTC). The weight is
        /// always given in kg.
        /// </summary>
        static WorkoutLogSerieModel Set(long exercise, int reps, decimal kg, int daysAgo = 0, bool warmUp = false) => new WorkoutLogSerieModel
        {
            Exercice = new ExerciceModel { Id = exercise }, Reps = reps, Weight = new MultiUnityWeight(kg, "kg"), IsWarmups = warmUp,
            LogDate = daysAgo == 0 ? default : DateTime.UtcNow.AddDays(-daysAgo)
        };

        /// <summary>
        /// form is appended to "GetRecommendation", so "NormalRIRForExercise" calls
        /// GetRecommendationNormalRIRForExercise. The default exercise 201 is Bench.
        /// </summary>
        RecommendationModel Reco(string token, string form, long exercise = 201) =>
            Call<RecommendationModel>(token, "GetRecommendation" + form, new GetRecommendationForExerciseModel { ExerciseId = exercise });

        GetUserProgramInfoResponseModel Program(string token) => Call<GetUserProgramInfoResponseModel>(token, "GetUserProgramInfo");

        const long Bench = 201;

        /// <summary>
        /// Neither a missing token nor an unknown one gets through. SubscriptionDetail answers true
        /// but does not make the user V1; only a paid subscription granted in the server's Store
        /// does.
        /// </summary>
        [Fact]
        public void Calls_without_a_signed_in_user_are_refused_and_only_a_paid_subscription_makes_a_V1_user()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, Send(null, "GetUserProgramInfo", null).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send("no-such-token", "IsV1User", null).StatusCode);
            var token = SignUp();
            Assert.False(Do(token, "IsV1User"));
            Assert.True(Do(token, "SubscriptionDetail", new SubscriptionModel { Email = "ana@example.com" }));
            Assert.False(Do(token, "IsV1User"));
            server.Services.GetRequiredService<Store>().GrantPaidSubscription("ana@example.com");
            Assert.True(Do(token, "IsV1User"));
        }

        [Fact]
        public void A_logged_set_shows_in_history_one_rep_max_statistics_and_the_next_recommendation()
        {
            var token = SignUp();
            Assert.True(Call<NewExerciseModel>(token, "IsNewExerciseWithSessionInfo", new ExerciceModel { Id = Bench }).IsNewExercise);
            // The warm-up set of 60 kg x 5 is logged together with the work set of 100 kg x 8 in
            // one call.
            Assert.True(Do(token, "AddWorkoutLogSerieList", new[] { Set(Bench, 5, 60, warmUp: true), Set(Bench, 8, 100) }));

            var news = Call<NewExerciseModel>(token, "IsNewExerciseWithSessionInfo", new ExerciceModel { Id = Bench });
            Assert.False(news.IsNewExercise);
            Assert.NotNull(news.LastLogDate);
            // Both sets come back in the order logged, the warm-up included.
            var sets = Call<HistoryModel[]>(token, "GetLastExerciseHistory", new ExerciceModel { Id = Bench }).Single().Exercises[0].Sets;
            Assert.Equal(new[] { 5, 8 }, sets.Select(s => s.Reps));
            // 100 kg x 8 gives 100 × (1 + 8/30) = 126.67. The warm-up's 60 × (1 + 5/30) = 70 is
            // lower, so it does not set the value.
            Assert.Equal(126.67m, Call<OneRMModel[]>(token, "GetOneRMForExercise", new GetOneRMforExerciseModel { ExerciseId = Bench }).Single().OneRM.Kg);

            var stats = Call<GetUserWorkoutLogAverageResponse>(token, "GetLogAverageWithSets");
            Assert.Equal(1, stats.WorkoutCount);
            Assert.Equal(new[] { 1 }, stats.Sets);
            Assert.Equal(126.67m, stats.Averages.Single().Average.Kg);
            // The total counts every set, warm-up included: 5 × 60 + 8 × 100 = 300 + 800 = 1100
            // kg.
            Assert.Equal(1100m, stats.HistoryExerciseModel.TotalWeight.Kg);
            Assert.Equal(1, stats.LastConsecutiveWorkoutDays);
            Assert.Equal("Bench Press", stats.AllExercises.Single().Label);

            // 2% over the estimated 1RM of 100 kg x 8 is 100 kg x 9.
            var reco = Reco(token, "NormalRIRForExercise");
            Assert.Equal((100m, 9, 3, 8), (reco.Weight.Kg, reco.Reps, reco.Series, reco.FirstWorkSetReps));
            // The warm-up weights are 50% and 80% of the 100 kg work weight.
            Assert.Equal(new[] { 50m, 80m }, reco.WarmUpsList.Select(w => w.WarmUpWeightSet.Kg));

            // The history set is edited in place and sent back, so the server can tell which
            // logged set it replaces.
            var work = sets[1];
            work.Weight = new MultiUnityWeight(110, "kg");
            Assert.True(Do(token, "EditWorkoutLogSeries", work));
            // After the edit to 110 kg x 8, the estimate is 110 × (1 + 8/30) = 139.33.
            Assert.Equal(139.33m, Call<OneRMModel[]>(token, "GetOneRMForExercise", new GetOneRMforExerciseModel { ExerciseId = Bench }).Single().OneRM.Kg);
            Assert.Equal(110m, Reco(token, "NormalRIRForExercise").Weight.Kg);
            Assert.True(Do(token, "DeleteWorkoutLogSeries", work));
            // After the delete only the warm-up set is left.
            Assert.Single(Call<HistoryModel[]>(token, "GetLastExerciseHistory", new ExerciceModel { Id = Bench }).Single().Exercises[0].Sets);
        }

        /// <summary>
        /// The first recommendation for exercise 221 is 20 kg x 12, a quarter of the 80 kg body
        /// weight. Once a set reaches the 10-rep maximum, the weight goes up by one increment
        /// instead of adding reps.
        /// </summary>
        [Fact]
        public void A_new_exercise_starts_from_the_body_weight_and_the_top_of_the_rep_range_takes_a_weight_step_in_the_users_unit()
        {
            var token = SignUp();
            Assert.True(Do(token, "SetUserBodyWeight", new UserInfosModel { BodyWeight = new MultiUnityWeight(80, "kg") }));
            var first = Reco(token, "NormalRIRForExercise", 221);
            Assert.Equal((20m, 12), (first.Weight.Kg, first.Reps));

            Assert.True(Do(token, "SetRepsMaximum", new SingleIntegerModel { IntValue = 10 }));
            Assert.True(Do(token, "AddWorkoutLogSerie", Set(Bench, 10, 100)));
            var reco = Reco(token, "NormalRIRForExercise");
            // 100 kg x 10 is already at the maximum of 10, so the weight rises by 2.5 kg and the
            // reps stay at 10.
            Assert.Equal((102.5m, 10), (reco.Weight.Kg, reco.Reps));

            Assert.True(Do(token, "SetUserMassUnit", new UserInfosModel { MassUnit = "lb" }));
            Assert.True(Do(token, "SetUserIncrements", new UserInfosModel { Increments = new MultiUnityWeight(5, "lb") }));
            reco = Reco(token, "RestPauseRIRForExercise");
            // With lb as the unit and a 5 lb increment, the weight is read in pounds and is a
            // multiple of 5 lb. Rest-pause gives one set with 2 pauses of 3 reps.
            Assert.Equal((225m, 10), (reco.Weight.Lb, reco.Reps));
            Assert.Equal((1, 2, 3), (reco.Series, reco.NbPauses, reco.NbRepsPauses));
        }

        /// <summary>
        /// 100 kg x 10 six days ago estimates 133.33 kg; 90 kg x 8 three days ago estimates 114 kg.
        /// That is a change of about −14.5%, beyond the −10% the test checks.
        /// </summary>
        [Fact]
        public void A_drop_in_estimated_one_rep_max_gives_a_deload_that_the_WithoutDeload_forms_skip()
        {
            var token = SignUp();
            Assert.True(Do(token, "AddWorkoutLogSerieList", new[] { Set(Bench, 10, 100, daysAgo: 6), Set(Bench, 8, 90, daysAgo: 3) }));

            var plain = Reco(token, "NormalRIRForExerciseWithoutDeload");
            Assert.False(plain.IsDeload);
            // Without the deload, the last session of 90 kg x 8 is built on as usual: one more rep
            // over 3 sets.
            Assert.Equal((90m, 9, 3), (plain.Weight.Kg, plain.Reps, plain.Series));
            var plainRestPause = Reco(token, "RestPauseRIRForExerciseWithoutDeload");
            Assert.Equal((false, 2), (plainRestPause.IsDeload, plainRestPause.NbPauses));

            var deload = Reco(token, "NormalRIRForExercise");
            Assert.True(deload.IsDeload);
            // The deload drops to 80 kg x 8 for a single set.
            Assert.Equal((80m, 8, 1), (deload.Weight.Kg, deload.Reps, deload.Series));
            Assert.True(deload.OneRMPercentage < -0.1m);
            var restPause = Reco(token, "RestPauseRIRForExercise");
            Assert.True(restPause.IsDeload);
            Assert.Equal(1, restPause.NbPauses);

            // The lighter session that follows is no new drop: the next one builds on 90 kg x 8.
            Assert.True(Do(token, "AddWorkoutLogSerie", Set(Bench, 8, 80)));
            var after = Reco(token, "NormalRIRForExercise");
            Assert.False(after.IsDeload);
            Assert.Equal((90m, 9), (after.Weight.Kg, after.Reps));
        }

        /// <summary>
        /// Program 10 starts at level 1 with workout 108 and needs 4 saved workouts. Saves
        /// alternate 108 and 109; the fourth save brings the count to 0 and moves the user to
        /// program 16, level 2, which starts at workout 110 and needs 6 saves.
        /// </summary>
        [Fact]
        public void Saved_workouts_move_the_program_on_and_level_up_to_the_next_program()
        {
            var token = SignUp();
            var info = Program(token);
            Assert.Equal((10L, 1, 108L, 4), (info.RecommendedProgram.Id, info.RecommendedProgram.Level, info.NextWorkoutTemplate.Id, info.RecommendedProgram.RemainingToLevelUp));

            info = Call<GetUserProgramInfoResponseModel>(token, "SaveGetWorkoutInfo", new WorkoutTemplateModel { Id = 108 });
            Assert.Equal((109L, 3), (info.NextWorkoutTemplate.Id, info.RecommendedProgram.RemainingToLevelUp));
            foreach (var workout in new[] { 109, 108, 109 })
                info = Call<GetUserProgramInfoResponseModel>(token, "SaveGetWorkoutInfo", new WorkoutTemplateModel { Id = workout });
            // After the saves 108, 109, 108 and 109, RemainingToLevelUp would reach 0, so the
            // answer already shows the next program.
            Assert.Equal((16L, 2, 110L, 6), (info.RecommendedProgram.Id, info.RecommendedProgram.Level, info.NextWorkoutTemplate.Id, info.RecommendedProgram.RemainingToLevelUp));
            Assert.Equal(1, Call<GetUserWorkoutLogAverageResponse>(token, "GetLogAverageWithSets").WorkoutCount);

            // Choosing the next workout switches program without counting a workout done.
            Assert.True(Do(token, "SaveWorkoutV2", new WorkoutTemplateModel { Id = 12645 }));
            info = Program(token);
            Assert.Equal((488L, 12645L, 4), (info.RecommendedProgram.Id, info.NextWorkoutTemplate.Id, info.RecommendedProgram.RemainingToLevelUp));

            // An own program of one workout that levels up to the gym program after one workout.
            Assert.True(Do(token, "CreateNewWorkoutTemplate", new WorkoutTemplateModel { Id = -1, Label = "Arms", Exercises = new() { new ExerciceModel { Id = Bench } } }));
            var arms = Call<GetUserWorkoutTemplateResponseModel>(token, "GetCustomWorkoutsForUser").Workouts.Single();
            // The group also uses Id −1 for a new record. With RequiredWorkoutToLevelUp = 1, one
            // saved workout moves the user on to NextProgramId 10.
            Assert.True(Do(token, "CreateNewWorkoutTemplateOrder", new WorkoutTemplateGroupModel { Id = -1, Label = "Mine", WorkoutTemplates = new() { arms }, NextProgramId = 10, RequiredWorkoutToLevelUp = 1 }));
            info = Call<GetUserProgramInfoResponseModel>(token, "SaveGetWorkoutInfo", new WorkoutTemplateModel { Id = arms.Id });
            Assert.Equal((10L, 108L, 4), (info.RecommendedProgram.Id, info.NextWorkoutTemplate.Id, info.RecommendedProgram.RemainingToLevelUp));
        }

        [Fact]
        public void Workouts_follow_the_equipment_and_a_featured_program_opens_with_its_code()
        {
            var token = SignUp();
            // Only equipment, the chin-up bar and the pulley are enabled, with plates and
            // dumbbells left off. Workout 108 is then expected to list only bodyweight exercises.
            var noWeights = new EquipmentModel { IsEquipmentEnabled = true, IsChinUpBarEnabled = true, IsPullyEnabled = true };
            var fullBody = Call<GetUserWorkoutTemplateResponseModel>(token, "GetCustomizedUserWorkout", noWeights).Workouts.Single(w => w.Id == 108);
            Assert.Equal(new[] { "Bodyweight Squat", "Push-Up", "Inverted Row", "Crunch" }, fullBody.Exercises.Select(e => e.Label));

            // Before any code is entered, the featured group holds a single order with Id −1 and
            // no real program.
            Assert.Equal(-1, Call<GetUserWorkoutTemplateGroupResponseModel>(token, "GetUserFeaturedProgramGroup").WorkoutOrders.Single().Id);
            Assert.False(Call<UnlockCodeResponseModel>(token, "IsValidFeatureProgramCodeV2", new FeaturedProgramModel { UnlockCode = "111111" }).Status);
            Assert.True(Call<UnlockCodeResponseModel>(token, "IsValidFeatureProgramCodeV2", new FeaturedProgramModel { UnlockCode = "246810" }).Status);
            var featured = Call<GetUserWorkoutTemplateGroupResponseModel>(token, "GetUserFeaturedProgramGroup").WorkoutOrders.Single();
            Assert.Equal((900L, 2), (featured.Id, featured.WorkoutTemplates.Count));

            // Applying program 900 sets custom reps of 4–8 with 4 sets on exercise 221, as the
            // settings call checks.
            Assert.True(Do(token, "UpdateSettingsForProgram", new WorkoutTemplateGroupModel { ProgramId = 900 }));
            var settings = Call<ExerciseSettingsModel>(token, "GetExerciseSettings", new ExerciseSettingsModel { Id = 221 });
            Assert.Equal((true, 4, 8, 4), (settings.IsCustomReps, settings.RepsMinValue, settings.RepsMaxValue, settings.SetCount));
        }
    }
}

/*
 * Every public method is a one-line wrapper that hands a body model and a failure policy to Post.
 * Post takes the endpoint from the wrapper's own name through CallerMemberName, so renaming a
 * wrapper changes the URL it calls. All calls share one static HttpClient, one set of JSON
 * settings and one counter of waiting calls that drives the loading indicator. The instance holds
 * no state of its own, and the private constructor leaves Instance as the only one. Calls may
 * overlap freely; they are counted, not queued.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SolmeVelWebApiSharedModel;

namespace SolmeVel
{
    /// <summary>
    /// The web API client of the pages. Each call posts its argument as JSON to
    /// <c>api/&lt;Name&gt;</c> under <see cref="Service.SolmeVelWebApi.BaseAddress"/>, as the signed-in
    /// user (bearer token), and reads the answer as JSON. Name is the method's name without its
    /// <c>WithoutLoader</c> / <c>WithoughtLoader</c> part, so a plain form and its ...WithoutLoader
    /// form call the same endpoint; the plain forms show the loading indicator while they wait.
    /// A call that takes a bare value (an id, a date, a time zone, an email) sends it in a small model.
    /// </summary>
    public class SolmeVelRestClient
    {
        public static SolmeVelRestClient Instance { get; } = new SolmeVelRestClient();

        /// <summary>
        /// What a failed call (no connection, a status other than success, a body that does not
        /// parse) gives its callers, chosen per method from how they handle it:
        /// Throw for callers that catch around the await; Null for callers that test the answer
        /// for null; False (a <see cref="BooleanModel"/> whose Result is false) for writes whose
        /// callers neither catch nor test, so a lost connection reads as "not done" instead of
        /// crashing the page.
        /// </summary>
        enum OnFailure { Throw, Null, False }

        /// <summary>
        /// Shared by every call for the app's whole life. Each request waits at most 30 seconds,
        /// and a timeout is a failure handled by the method's OnFailure.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        /// <summary>
        /// Used for both sending and reading; a reference loop in a body is skipped instead of
        /// making serialisation throw.
        /// </summary>
        static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
        /// <summary>
        /// loaders counts the calls that asked for the indicator and have not yet ended. Only
        /// Loader reads or writes it, and only under this lock.
        /// </summary>
        static readonly object loaderLock = new object();
        static int loaders;

        SolmeVelRestClient()
        {
        }

        // Exercises
        public Task<GetUserExerciseResponseModel> GetUserExercise(string email) => Post<GetUserExerciseResponseModel>(new StringModel { Value = email }, OnFailure.Throw);
        public Task<ExerciceModel> GetExercise(GetExerciseRequest request) => Post<ExerciceModel>(request, OnFailure.Throw);
        public Task<ExerciceModel> CreateNewExercise(AddUserExerciseModel model) => Post<ExerciceModel>(model, OnFailure.Throw);
        public Task<BooleanModel> RenameExercise(ExerciceModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> DeleteExercise(ExerciceModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> ResetExercise(ExerciceModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<ExerciseSettingsModel> GetExerciseSettings(ExerciseSettingsModel model) => Post<ExerciseSettingsModel>(model, OnFailure.Null);
        public Task<BooleanModel> AddUpdateExerciseSettings(ExerciseSettingsModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> AddUpdateUserDefaultExerciseSettings(ExerciseSettingsModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> AddUpdateExerciseUserLightSessionWithBodyPart(LightSessionModel model) => Post<BooleanModel>(model, OnFailure.Throw);
        public Task<NewExerciseModel> IsNewExerciseWithSessionInfo(ExerciceModel model) => Post<NewExerciseModel>(model, OnFailure.Null);
        /// <summary>
        /// Uses the same endpoint as IsNewExerciseWithSessionInfo but shows no indicator; both give
        /// null on failure.
        /// </summary>
        public Task<NewExerciseModel> IsNewExerciseWithSessionInfoWithoutLoader(ExerciceModel model) => Post<NewExerciseModel>(model, OnFailure.Null);
        /// <summary>
        /// Only the id is set in the model that is sent.
        /// </summary>
        public Task<List<HistoryModel>> GetLastExerciseHistory(long exerciseId) => Post<List<HistoryModel>>(new ExerciceModel { Id = exerciseId }, OnFailure.Throw);
        public Task<List<OneRMModel>> GetOneRMForExercise(GetOneRMforExerciseModel model) => Post<List<OneRMModel>>(model, OnFailure.Throw);

        // Recommendations
        public Task<RecommendationModel> GetRecommendationNormalRIRForExercise(GetRecommendationForExerciseModel model) => Post<RecommendationModel>(model, OnFailure.Throw);
        /// <summary>
        /// The WithoutLoaderWithoutDeload forms drop only WithoutLoader, so they post to the
        /// WithoutDeload endpoint without the indicator. All recommendation calls throw on failure,
        /// which is what FetchReco's catch receives.
        /// </summary>
        public Task<RecommendationModel> GetRecommendationNormalRIRForExerciseWithoutDeload(GetRecommendationForExerciseModel model) => Post<RecommendationModel>(model, OnFailure.Throw);
        public Task<RecommendationModel> GetRecommendationNormalRIRForExerciseWithoutLoaderWithoutDeload(GetRecommendationForExerciseModel model) => Post<RecommendationModel>(model, OnFailure.Throw);
        public Task<RecommendationModel> GetRecommendationRestPauseRIRForExercise(GetRecommendationForExerciseModel model) => Post<RecommendationModel>(model, OnFailure.Throw);
        public Task<RecommendationModel> GetRecommendationRestPauseRIRForExerciseWithoutDeload(GetRecommendationForExerciseModel model) => Post<RecommendationModel>(model, OnFailure.Throw);
        public Task<RecommendationModel> GetRecommendationRestPauseRIRForExerciseWithoutLoaderWithoutDeload(GetRecommendationForExerciseModel model) => Post<RecommendationModel>(model, OnFailure.Throw);

        // Logged sets and workouts
        public Task<BooleanModel> AddWorkoutLogSerie(WorkoutLogSerieModelEx model) => Post<BooleanModel>(model, OnFailure.False);
        /// <summary>
        /// The list is serialised as a JSON array.
        /// </summary>
        public Task<BooleanModel> AddWorkoutLogSerieList(List<WorkoutLogSerieModel> models) => Post<BooleanModel>(models, OnFailure.False);
        public Task<BooleanModel> AddNewExerciseLogWithMoreSet(NewExerciceLogModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> EditWorkoutLogSeries(WorkoutLogSerieModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> DeleteWorkoutLogSeries(WorkoutLogSerieModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> DeleteWorkoutLog(DeleteWorkoutLogExerciseModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> DeleteUserWorkoutLogExercise(DeleteWorkoutLogExerciseModel model) => Post<BooleanModel>(model, OnFailure.False);
        /// <summary>
        /// SaveWorkout and SaveWorkoutV2 send the same model but differ on failure: the first
        /// throws, the second gives null.
        /// </summary>
        public Task<BooleanModel> SaveWorkout(long workoutTemplateId) => Post<BooleanModel>(new WorkoutTemplateModel { Id = workoutTemplateId }, OnFailure.Throw);
        public Task<BooleanModel> SaveWorkoutV2(long workoutTemplateId) => Post<BooleanModel>(new WorkoutTemplateModel { Id = workoutTemplateId }, OnFailure.Null);
        public Task<GetUserProgramInfoResponseModel> SaveGetWorkoutInfo(long workoutTemplateId) => Post<GetUserProgramInfoResponseModel>(new WorkoutTemplateModel { Id = workoutTemplateId }, OnFailure.Null);

        // Workouts and programs
        public Task<GetUserWorkoutTemplateResponseModel> GetUserWorkout() => Post<GetUserWorkoutTemplateResponseModel>(null, OnFailure.Throw);
        public Task<GetUserWorkoutTemplateResponseModel> GetCustomWorkoutsForUser() => Post<GetUserWorkoutTemplateResponseModel>(null, OnFailure.Throw);
        public Task<GetUserWorkoutTemplateResponseModel> GetCustomizedUserWorkout(EquipmentModel equipment) => Post<GetUserWorkoutTemplateResponseModel>(equipment, OnFailure.Throw);
        public Task<GetUserWorkoutTemplateGroupResponseModel> GetUserWorkoutGroup() => Post<GetUserWorkoutTemplateGroupResponseModel>(null, OnFailure.Throw);
        public Task<GetUserWorkoutTemplateGroupResponseModel> GetUserFeaturedProgramGroup() => Post<GetUserWorkoutTemplateGroupResponseModel>(null, OnFailure.Null);
        public Task<GetUserProgramInfoResponseModel> GetUserProgramInfo() => Post<GetUserProgramInfoResponseModel>(null, OnFailure.Null);
        /// <summary>
        /// Unlike the other template writes, this one gives null rather than false on failure.
        /// </summary>
        public Task<BooleanModel> CreateNewWorkoutTemplate(WorkoutTemplateModel model) => Post<BooleanModel>(model, OnFailure.Null);
        public Task<BooleanModel> RenameWorkoutTemplate(WorkoutTemplateModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> DeleteWorkoutTemplateModel(WorkoutTemplateModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> CreateNewWorkoutTemplateOrder(WorkoutTemplateGroupModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> RenameWorkoutTemplateGroup(WorkoutTemplateGroupModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> DeleteWorkoutTemplateGroupModel(WorkoutTemplateGroupModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<WorkoutTemplateSettingsModel> GetWorkoutSettings(WorkoutTemplateSettingsModel model) => Post<WorkoutTemplateSettingsModel>(model, OnFailure.Null);
        public Task<BooleanModel> AddUpdateWorkoutSettings(WorkoutTemplateSettingsModel model) => Post<BooleanModel>(model, OnFailure.False);
        /// <summary>
        /// Only ProgramId is set in the model.
        /// </summary>
        public Task<BooleanModel> UpdateSettingsForProgram(long programId) => Post<BooleanModel>(new WorkoutTemplateGroupModel { ProgramId = programId }, OnFailure.False);
        public Task<UnlockCodeResponseModel> IsValidFeatureProgramCodeV2(FeaturedProgramModel model) => Post<UnlockCodeResponseModel>(model, OnFailure.Null);

        // Statistics
        public Task<GetUserWorkoutLogAverageResponse> GetUserWorkoutLogAverageWithSets(TimeZoneInfo timeZone) => Post<GetUserWorkoutLogAverageResponse>(Zone(timeZone), OnFailure.Null);
        public Task<GetUserWorkoutLogAverageResponse> GetUserWorkoutLogAverageWithSetsWithoutLoader(TimeZoneInfo timeZone) => Post<GetUserWorkoutLogAverageResponse>(Zone(timeZone), OnFailure.Null);
        public Task<GetUserWorkoutLogAverageResponse> GetUserWorkoutProgramTimeZoneInfo(TimeZoneInfo timeZone) => Post<GetUserWorkoutLogAverageResponse>(Zone(timeZone), OnFailure.Null);
        public Task<GetUserWorkoutLogAverageResponse> GetUserWorkoutProgramTimeZoneInfoWithoutLoader(TimeZoneInfo timeZone) => Post<GetUserWorkoutLogAverageResponse>(Zone(timeZone), OnFailure.Null);
        public Task<GetUserWorkoutLogAverageResponse> GetLogAverageWithSets() => Post<GetUserWorkoutLogAverageResponse>(null, OnFailure.Throw);
        /// <summary>
        /// The WithoughtLoader spelling is stripped too, so this call and GetLogAverageWithSets
        /// share one endpoint.
        /// </summary>
        public Task<GetUserWorkoutLogAverageResponse> GetLogAverageWithSetsWithoughtLoader() => Post<GetUserWorkoutLogAverageResponse>(null, OnFailure.Throw);
        public Task<GetUserWorkoutLogAverageResponse> GetUserWorkoutLogAverageWithUserStats() => Post<GetUserWorkoutLogAverageResponse>(null, OnFailure.Null);
        public Task<GetUserWorkoutLogAverageResponse> GetUserWorkoutLogAverageWithUserStatsWithoutLoader() => Post<GetUserWorkoutLogAverageResponse>(null, OnFailure.Null);
        public Task<GetUserWorkoutLogAverageResponse> GetUserWorkoutLogAverageForExercise(GetUserWorkoutLogAverageForExerciseRequest request) => Post<GetUserWorkoutLogAverageResponse>(request, OnFailure.Null);
        public Task<GetUserWorkoutLogAverageResponse> GetUserWorkoutLogAverageForExerciseForPeriod(GetUserWorkoutLogAverageForExerciseRequest request) => Post<GetUserWorkoutLogAverageResponse>(request, OnFailure.Null);

        // User settings
        public Task<BooleanModel> SetRepsMinimum(SingleIntegerModel model) => Post<BooleanModel>(model, OnFailure.Throw);
        public Task<BooleanModel> SetRepsMaximum(SingleIntegerModel model) => Post<BooleanModel>(model, OnFailure.Throw);
        public Task<BooleanModel> SetUserSetCount(UserInfosModel model) => Post<BooleanModel>(model, OnFailure.Throw);
        public Task<BooleanModel> SetCustomWarmups(UserInfosModel model) => Post<BooleanModel>(model, OnFailure.Throw);
        public Task<BooleanModel> SetUserIncrements(UserInfosModel model) => Post<BooleanModel>(model, OnFailure.Throw);
        public Task<BooleanModel> SetUserQuickMode(UserInfosModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> SetUserBodyWeight(UserInfosModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> SetUserMassUnit(UserInfosModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> SetUserBackOffSet(UserInfosModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> SetUserSetStyle(UserInfosModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> SetUserCardio(UserInfosModel model) => Post<BooleanModel>(model, OnFailure.False);
        public Task<BooleanModel> SetUserEquipmentSettings(EquipmentModel model) => Post<BooleanModel>(model, OnFailure.False);
        /// <summary>
        /// The date is sent as DateTimeModel's Value.
        /// </summary>
        public Task<BooleanModel> SetUserCreationDate(DateTime creationDate) => Post<BooleanModel>(new DateTimeModel { Value = creationDate }, OnFailure.False);

        // Account and subscription
        public Task<BooleanModel> IsV1User() => Post<BooleanModel>(null, OnFailure.False);
        public Task<BooleanModel> IsV1UserWithoutLoader() => Post<BooleanModel>(null, OnFailure.Null);
        public Task<BooleanModel> SubscriptionDetail(SubscriptionModel model) => Post<BooleanModel>(model, OnFailure.Throw);
        public Task<BooleanModel> SubscriptionDetailIfNotExist(SubscriptionModel model) => Post<BooleanModel>(model, OnFailure.Throw);

        /// <summary>The time zone as the web API takes it: its id and its offset from UTC now.</summary>
        static TimeZoneInfoModel Zone(TimeZoneInfo timeZone)
        {
            // A zone at UTC+2 right now gives 120, and one at UTC−5 gives −300. The offset is
            // taken at call time, so daylight saving changes it with the season.
            var zone = timeZone ?? TimeZoneInfo.Local;
            return new TimeZoneInfoModel
            {
                TimeZoneId = zone.Id,
                UtcOffsetMinutes = (int)zone.GetUtcOffset(DateTime.UtcNow).TotalMinutes
            };
        }

        /// <summary>
        /// Posts <paramref name="body"/> (an empty object when null) to the endpoint named after
        /// the calling method and reads the answer as <typeparamref name="T"/>. A failure (no
        /// connection, a timeout, a status other than success, an empty body or one that does not
        /// parse) is handled as <paramref name="onFailure"/> says.
        /// </summary>
        async Task<T> Post<T>(object body, OnFailure onFailure, [CallerMemberName] string method = null) where T : class
        {
            // Both spellings are removed wherever they occur:
            // GetRecommendationNormalRIRForExerciseWithoutLoaderWithoutDeload becomes
            // GetRecommendationNormalRIRForExerciseWithoutDeload.
            var name = method.Replace("WithoutLoader", "").Replace("WithoughtLoader", "");
            // The indicator is wanted only when nothing was removed, which means the plain form
            // was called.
            var loader = name == method;
            if (loader)
                Loader(true);
            try
            {
                // BaseAddress must be absolute. "api/" + name is resolved against it, so a
                // trailing slash on BaseAddress decides whether its last path segment is kept.
                using (var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(global::SolmeVel.Service.SolmeVelWebApi.BaseAddress), "api/" + name)))
                {
                    // With no signed-in user or no token the request goes without an Authorization
                    // header.
                    var token = global::SolmeVel.Service.Settings.Settings.User?.AccessToken;
                    if (!string.IsNullOrEmpty(token))
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    // A null body is posted as {} rather than as JSON null.
                    request.Content = new StringContent(body == null ? "{}" : JsonConvert.SerializeObject(body, jsonSettings), Encoding.UTF8, "application/json");
                    using (var response = await client.SendAsync(request))
                    {
                        // The body is read before the status check so the error message can
                        // include it.
                        var text = await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode)
                            throw new HttpRequestException($"api/{name} answered {(int)response.StatusCode} {response.ReasonPhrase}: {text}");
                        var result = JsonConvert.DeserializeObject<T>(text, jsonSettings);
                        // An empty body or the text "null" deserialises to null and is treated as
                        // a failure, so a Throw call never hands null to its caller.
                        if (result == null)
                            throw new HttpRequestException($"api/{name} answered with an empty body");
                        return result;
                    }
                }
            }
            catch (Exception e) when (onFailure != OnFailure.Throw)
            {
                // The when filter lets Throw exceptions pass untouched; for the other policies the
                // failure is logged with the wrapper's name and then mapped to a result.
                Debug.WriteLine($"SolmeVelRestClient.{method} failed: {e}");
                // For False the as T cast succeeds because every False wrapper asks for
                // BooleanModel. For Null, or for a T that is not BooleanModel, the result is null.
                return onFailure == OnFailure.False ? new BooleanModel { Result = false } as T : null;
            }
            finally
            {
                // Runs on success, mapped failure and rethrow alike, so every counted start gets
                // its matching end.
                if (loader)
                    Loader(false);
            }
        }

        /// <summary>
        /// Shows the loading indicator when the first call that wants it starts and hides it when
        /// the last one ends, so overlapping calls do not hide it early. The indicator never
        /// fails a call.
        /// </summary>
        static void Loader(bool show)
        {
            // One lock covers both the counter and the show or hide, so two calls can never both
            // see 1 or both see 0.
            lock (loaderLock)
            {
                // With overlapping calls: A starts (count 1, shown), B starts (2), A ends (1,
                // still shown), B ends (0, hidden).
                loaders += show ? 1 : -1;
                try
                {
                    if (show && loaders == 1)
                        global::Acr.UserDialogs.UserDialogs.Instance.ShowLoading();
                    else if (!show && loaders == 0)
                        global::Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
                catch (Exception e)
                {
                    // A failing indicator is only logged. The count was already changed above, so
                    // the counting stays correct.
                    Debug.WriteLine($"SolmeVelRestClient loader: {e}");
                }
            }
        }
    }
}

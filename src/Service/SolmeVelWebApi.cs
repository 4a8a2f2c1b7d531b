using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SolmeVelWebApiSharedModel;
using SolmeVelWebApiSharedModel.UserAccounts;

namespace SolmeVel.Service
{
    // The web API's synchronous calls. Each posts JSON and waits for the answer.
    public static class SolmeVelWebApi
    {
        // The web API's address: a setting; SOLMEVEL_API overrides the default.
        public static string BaseAddress => Environment.GetEnvironmentVariable("SOLMEVEL_API") ?? "http://localhost:5080/";

        static readonly HttpClient client = new HttpClient();

        static T Post<T>(string path, object body)
        {
            return Task.Run(async () =>
            {
                var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(new Uri(new Uri(BaseAddress), path), content);
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }).GetAwaiter().GetResult();
        }

        public static class UserAccounts
        {
            public static WebApiResult<Person> UserAccountsGetPersonLast4(SearchLast4 search)
            {
                return Post<WebApiResult<Person>>("api/UserAccounts/GetPersonLast4", search);
            }

            public static WebApiResult<LoginSuccessResult> UserAccountsLogin(LoginModel login)
            {
                return Post<WebApiResult<LoginSuccessResult>>("api/UserAccounts/Login", login);
            }

            // A new account, signed in: the answer is the sign-in's, or the server's reason why not.
            public static WebApiResult<LoginSuccessResult> UserAccountsRegister(RegisterModel register)
            {
                return Post<WebApiResult<LoginSuccessResult>>("api/UserAccounts/Register", register);
            }
        }
    }
}

// The web API stand-in: a minimal API on loopback that answers the app's calls from data kept in
// memory. Start it with --urls http://127.0.0.1:<port>. The accounts are here; the app's other
// endpoints (one per method of its REST client) are in Catalogue.cs, UserData.cs, Logging.cs and
// Recommendations.cs, each answering only a signed-in user (bearer token from sign-in).
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SolmeVelWebApiSharedModel;
using SolmeVelWebApiSharedModel.UserAccounts;

namespace SolmeVelServer
{
    public static class StubServer
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var store = new Store(Catalogue.Load());
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            var accounts = store.Accounts;

            app.MapPost("/api/UserAccounts/Register", (RegisterModel model) =>
            {
                if (string.IsNullOrWhiteSpace(model.EmailAddress) || string.IsNullOrEmpty(model.Password))
                    return new WebApiResult<LoginSuccessResult> { Ok = false, ErrorMessage = "An email and a password are needed." };
                if (accounts.Create(model.EmailAddress, model.Firstname, model.Password, model.Last4, model.Gender, model.EmailProvider) == null)
                    return new WebApiResult<LoginSuccessResult> { Ok = false, ErrorMessage = "This email already has an account." };
                return SignIn(store, model.EmailAddress, model.Password);
            });

            app.MapPost("/api/UserAccounts/Login", (LoginModel model) => SignIn(store, model.Username, model.Password));

            // Ok when an account has this email and these last 4 digits.
            app.MapPost("/api/UserAccounts/GetPersonLast4", (SearchLast4 search) =>
            {
                var account = accounts.Find(search.Email);
                return account != null && account.Last4 == search.Last4
                    ? new WebApiResult<Person> { Ok = true, Result = new Person { Email = account.Email, Firstname = account.Firstname } }
                    : new WebApiResult<Person> { Ok = false, ErrorMessage = "No such person." };
            });

            store.Catalogue.Map(app);
            UserDataEndpoints.Map(app, store);
            Logging.Map(app, store);
            Recommendations.Map(app, store);
            return app;
        }

        static WebApiResult<LoginSuccessResult> SignIn(Store store, string email, string password)
        {
            var token = store.Accounts.SignIn(email, password);
            if (token == null)
                return new WebApiResult<LoginSuccessResult> { Ok = false, ErrorMessage = "The email and password do not match." };
            var user = store.UserFor(store.Accounts.Find(email));
            lock (user)
                return new WebApiResult<LoginSuccessResult> { Ok = true, Result = new LoginSuccessResult
                {
                    access_token = token, userName = user.Account.Email, firstName = user.Account.Firstname, massUnit = user.MassUnit, creationDate = user.CreationDate,
                    settings = new UserInfosModel
                    {
                        MassUnit = user.MassUnit, Increments = user.Increments, Min = user.Min, Max = user.Max, WarmupsValue = user.Warmups, SetCount = user.SetCount,
                        IsNormalSet = user.IsNormalSet, IsBackOffSet = user.IsBackOffSet, IsQuickMode = user.IsQuickMode, IsCardio = user.IsCardio
                    },
                    repsMinimum = user.RepsMinimum, repsMaximum = user.RepsMaximum, equipment = user.Equipment, gender = user.Account.Gender, emailProvider = user.Account.EmailProvider
                } };
        }
    }
}

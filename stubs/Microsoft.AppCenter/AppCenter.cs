// Stand-in for the Microsoft.AppCenter package (crash and analytics service), which is not served
// here: starting it and naming the user only write to the console.
using System;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.Error.WriteLine($"[appcenter] started: {string.Join(", ", services.Select(s => s.Name))}");
        }

        public static void SetUserId(string userId)
        {
            Console.Error.WriteLine($"[appcenter] user: {userId}");
        }
    }
}

// The phone stand-in, loaded with the app into an assembly load context of its own, so that each
// start is a fresh app process: nothing static is left over from an earlier start or test.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using Xunit;

namespace SolmeVel.Tests
{
    public sealed class PhoneHandle : IDisposable
    {
        class PhoneContext : AssemblyLoadContext
        {
            readonly string folder = Path.GetDirectoryName(typeof(PhoneHandle).Assembly.Location);

            public PhoneContext() : base("phone", isCollectible: true)
            {
            }

            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(folder, name.Name + ".dll");
                return File.Exists(path) && !name.Name.StartsWith("xunit") ? LoadFromAssemblyPath(path) : null;
            }
        }

        readonly PhoneContext context = new PhoneContext();
        readonly object phone;

        public PhoneHandle()
        {
            var type = context.LoadFromAssemblyName(new AssemblyName("Device")).GetType("Phone.Phone");
            phone = Call(type, null, "StartApp");
        }

        static object Call(Type type, object target, string name, params object[] args)
        {
            try
            {
                return type.GetMethod(name).Invoke(target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
        }

        object Call(string name, params object[] args) => Call(phone.GetType(), phone, name, args);

        public string Screen() => (string)Call("Screen");
        public string Tap(string what) => (string)Call("Tap", what);
        public string Type(string what, string text) => (string)Call("Type", what, text);
        public string Answer(string answer) => (string)Call("Answer", answer);
        public string Move(string what, int position) => (string)Call("Move", what, position);
        public string Back() => (string)Call("Back");
        public string Airplane(bool on) => (string)Call("Airplane", on);

        // The screen once it shows all of texts, waited for up to seconds: pages fill, and dialogs
        // and popups open, a moment after what opens them.
        public string WaitFor(double seconds, params string[] texts)
        {
            var screen = Screen();
            for (var clock = Stopwatch.StartNew(); !Array.TrueForAll(texts, screen.Contains) && clock.Elapsed < TimeSpan.FromSeconds(seconds); screen = Screen())
                Thread.Sleep(100);
            foreach (var text in texts)
                Assert.Contains(text, screen);
            return screen;
        }
        // Runs a static async method of InApp inside this phone's app, on its main thread.
        public void RunInApp(string method)
        {
            var inApp = context.LoadFromAssemblyName(typeof(PhoneHandle).Assembly.GetName()).GetType(typeof(InApp).FullName).GetMethod(method);
            Call("Run", (Func<System.Threading.Tasks.Task>)(() => (System.Threading.Tasks.Task)inApp.Invoke(null, new[] { phone })));
        }

        // What crashed the app, if anything did.
        public string[] Crashes => ((System.Collections.Generic.IEnumerable<Exception>)phone.GetType().GetProperty("Crashes").GetValue(phone)).Select(e => e.ToString()).ToArray();

        public void Dispose()
        {
            Call("Dispose");
            context.Unload();
        }
    }
}

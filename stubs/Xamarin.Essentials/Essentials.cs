// Stand-in for the platform build of the Xamarin.Essentials package on the phone stand-in. The
// package served here holds only its reference build, whose members all throw; on a phone, the
// platform's build takes its place at run time, and this assembly does the same for the phone
// stand-in, with only the members the app calls. The phone gives it its part at its start
// (Platform.Init): where it shows what the app shares or copies, and the installed app's version.
// Preferences are kept in preferences.json in the app's data folder
// (Environment.SpecialFolder.LocalApplicationData), so they outlast a restart of the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        internal static Action<string> Show = text => { };
        internal static string Version = "", Build = "";

        public static void Init(Action<string> show, string version, string build)
        {
            Show = show;
            Version = version;
            Build = build;
        }
    }

    // The phone's share sheet: what is shared is shown.
    public static class Share
    {
        public static Task RequestAsync(string text)
        {
            Platform.Show($"[share: \"{text}\"]");
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareTextRequest request)
        {
            Platform.Show($"[share: \"{request.Subject}\" {request.Uri}]");
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Subject { get; set; }
        public string Uri { get; set; }
    }

    // The phone's clipboard: it keeps the text copied last, and shows it.
    public static class Clipboard
    {
        static string text;

        public static Task SetTextAsync(string value)
        {
            text = value;
            Platform.Show($"[clipboard: {text}]");
            return Task.CompletedTask;
        }
    }

    public static class Preferences
    {
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "preferences.json");

        static Dictionary<string, bool> Load() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, bool>>(File.ReadAllText(FilePath)) : new Dictionary<string, bool>();

        public static bool Get(string key, bool defaultValue) => Load().TryGetValue(key, out var value) ? value : defaultValue;

        public static void Set(string key, bool value)
        {
            var values = Load();
            values[key] = value;
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
        }
    }

    // The version and build of the app installed on the phone.
    public static class VersionTracking
    {
        public static string CurrentVersion => Platform.Version;
        public static string CurrentBuild => Platform.Build;
    }

    public enum EnergySaverStatus
    {
        Unknown = 0,
        On = 1,
        Off = 2
    }

    // The phone is never in energy saver mode.
    public static class Battery
    {
        public static EnergySaverStatus EnergySaverStatus => EnergySaverStatus.Off;
    }
}

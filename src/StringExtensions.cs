namespace SolmeVel
{
    public static class StringExtensions
    {
        // Numbers shown and parsed by the app use a dot, whatever the phone's language.
        public static string ReplaceWithDot(this string text) => text?.Replace(',', '.');

        public static string FirstCharToUpper(this string text) => string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);
    }
}

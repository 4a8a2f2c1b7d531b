using System;
using System.Collections.Generic;
using SolmeVel.Resx;
using Xamarin.Forms;

namespace SolmeVel.Constants
{
    public static class AppThemeConstants
    {
        public static Color TextColorBlack = Color.FromHex("#000000");
        public static Color BlueColor = Color.FromHex("#195377");
        public static Color DefaultColor = Color.FromHex("#F2F2F2");
        public static Color OffBlackColor = Color.FromHex("#333333");

        // Links on a light background.
        public static Color BlueLightColor = Color.FromHex("#2E8BC0");
        // Texts on the dark set rows.
        public static Color ReysBlueColor = Color.FromHex("#38A8E0");
        // Delete actions.
        public static Color DeleteColor = Color.FromHex("#D32F2F");

        // The square weight and reps boxes of a set row.
        public static double SetCellEntryHeight = 50;
        public static float SetCellEntryCornerRadius = 6;
        public static double SetCellEntryBigFontSize = 22;

        static readonly Random random = new Random();

        // A new colour on each read, dark enough for white text (the chat's initial badges).
        public static Color RandomColor => Color.FromRgb(random.Next(40, 200), random.Next(40, 200), random.Next(40, 200));

        // The badge colour of each chat user, by user id, so a user keeps one colour.
        public static Dictionary<string, Color> ProfileColor = new Dictionary<string, Color>();

        // How long ago a day was, in words: "today", "1 day ago", "5 days ago", "a month ago"...
        public static string TimeAgo(DateTime date)
        {
            var days = (int)(DateTime.Now.Date - date.Date).TotalDays;
            if (days <= 0)
                return AppResources.TodayLowercase;
            if (days == 1)
                return $"1 {AppResources.DayAgo}";
            if (days >= 30 && days < 60)
                return AppResources.AMonthAgo;
            if (days >= 365 && days < 730)
                return AppResources.AYearAgo;
            return $"{days} {AppResources.DaysAgo}";
        }

        // The local time of day of a chat message, from the chat service's time (milliseconds
        // since 1970, UTC).
        public static string ChatTimeAgo(long createdAt)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(createdAt).LocalDateTime.ToString("hh:mm tt");
        }

        // The name of a body part, by the id the exercises carry.
        public static string GetBodyPartName(long? bodyPartId)
        {
            switch (bodyPartId)
            {
                case 1: return "Cardio";
                case 2: return "Shoulders";
                case 3: return "Chest";
                case 4: return "Back";
                case 5: return "Biceps";
                case 6: return "Triceps";
                case 7: return "Abs";
                case 8: return "Legs";
                case 9: return "Calves";
                case 10: return "Neck";
                case 11: return "Forearm";
                default: return "Other";
            }
        }
    }
}

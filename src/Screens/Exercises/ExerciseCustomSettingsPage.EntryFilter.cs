/*
 * Keeps an entry's text to digits only, trimming the last character after any other edit.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.Exercises
{
    public partial class ExerciseCustomSettingsPage : SolmeVel.Layout.SolmeVelPage
    {
        void SetEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Commas become periods first, so any separator also fails; empty text passes.
            if (!System.Text.RegularExpressions.Regex.IsMatch(e.NewTextValue.Replace(",", "."), @"^\d+(?:\d{0,2})?$", System.Text.RegularExpressions.RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)) && !string.IsNullOrEmpty(e.NewTextValue))
            {
                var entry = (Entry)sender;
                // For example "12a" becomes "12".
                entry.Text = e.NewTextValue.Substring(0, e.NewTextValue.Length - 1);
            }
        }

    }

}

/*
 * Rebuilds FormattedText every time RawText changes. ShowRawText cuts the text at each link match
 * into plain spans and underlined link spans. Each link span gets its own tap command that passes
 * its address to Open, and Open hands absolute addresses to the platform.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace SolmeVel.Controls
{
    // A label whose RawText holds links written as [text](address); each link shows its text,
    // underlined, and opens its address (a web page or a mail) when tapped.
    public class HyperlinkLabel : Label
    {
        /// <summary>
        /// Group 1 is the link text, which cannot contain "]". Group 2 is the address, which cannot
        /// contain ")" or whitespace. A link whose address holds a space therefore does not match
        /// and shows exactly as written.
        /// </summary>
        static readonly Regex Link = new Regex(@"\[([^\]]+)\]\(([^)\s]+)\)");

        public static readonly BindableProperty RawTextProperty =
            BindableProperty.Create(nameof(RawText), typeof(string), typeof(HyperlinkLabel), null,
                propertyChanged: (bindable, oldValue, newValue) => ((HyperlinkLabel)bindable).ShowRawText());

        public string RawText
        {
            get => (string)GetValue(RawTextProperty);
            set => SetValue(RawTextProperty, value);
        }

        void ShowRawText()
        {
            // A null RawText shows as empty. For example, "a [b](c) d" gives three spans: "a ",
            // then "b" underlined, then " d". The start index only moves past each match, so the
            // text between and after matches is kept.
            var text = RawText ?? "";
            var formatted = new FormattedString();
            var start = 0;
            foreach (Match match in Link.Matches(text))
            {
                if (match.Index > start)
                    formatted.Spans.Add(new Span { Text = text.Substring(start, match.Index - start) });
                // Declared inside the loop, so each tap command captures its own link's address
                // and not the last one's.
                var address = match.Groups[2].Value;
                var link = new Span { Text = match.Groups[1].Value, TextDecorations = TextDecorations.Underline, TextColor = Color.FromHex("#195377") };
                link.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Open(address)) });
                formatted.Spans.Add(link);
                start = match.Index + match.Length;
            }
            if (start < text.Length)
                formatted.Spans.Add(new Span { Text = text.Substring(start) });
            FormattedText = formatted;
        }

        static void Open(string address)
        {
            // Only absolute addresses open. The "c" in the example above is not one, so tapping it
            // does nothing.
            if (Uri.TryCreate(address, UriKind.Absolute, out var uri))
                Device.OpenUri(uri);
        }
    }
}

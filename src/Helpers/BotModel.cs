using Xamarin.Forms;

namespace SolmeVel.Helpers
{
    // The kinds of rows of the home chat.
    public enum BotType
    {
        // Shown while the data loads.
        Loader,
        // The progress chart.
        Chart,
        // The coach's text.
        Ques,
        // The user's answer.
        Ans,
        // The strength and sets changes.
        Stats
    }

    // A row of the home chat.
    public class BotModel
    {
        public BotType Type { get; set; }

        public string Question { get; set; }

        public string Answer { get; set; }

        // Stats rows: the strength change, its arrow image and colour.
        public string StrengthPerText { get; set; }

        public string StrengthImage { get; set; }

        public Color StrengthTextColor { get; set; }

        // Stats rows: the change of work sets, its arrow image and colour.
        public string SetsPerText { get; set; }

        public string SetsImage { get; set; }

        public Color SetTextColor { get; set; }
    }
}

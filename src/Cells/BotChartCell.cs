using System.Linq;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using SolmeVel.Resx;
using Xamarin.Forms;

namespace SolmeVel.Cells
{
    // The progress chart in the home chat: the strength averages and the work sets of the recent
    // workouts, oldest first, from the averages the home page keeps (App.UserWorkoutContexts), in
    // the user's unit.
    public class BotChartCell : ViewCell
    {
        readonly PlotView plotView = new PlotView { HeightRequest = 200 };

        public BotChartCell()
        {
            View = plotView;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var workouts = App.Current.UserWorkoutContexts.workouts;
            var isKg = LocalDBManager.Instance.GetDBSetting("massunit")?.Value == "kg";
            var plot = new PlotModel { Title = AppResources.MaxStrengthCapital };
            var strength = new LineSeries { Title = AppResources.MaxStrength };
            var sets = new LineSeries { Title = AppResources.WorkSetsNoColon, LineStyle = LineStyle.Dash };
            if (workouts?.Averages != null)
                foreach (var average in workouts.Averages.OrderBy(a => a.Date))
                    strength.Points.Add(new DataPoint(strength.Points.Count + 1, (double)(isKg ? average.Average.Kg : average.Average.Lb)));
            if (workouts?.Sets != null)
                foreach (var count in Enumerable.Reverse(workouts.Sets))
                    sets.Points.Add(new DataPoint(sets.Points.Count + 1, count));
            plot.Series.Add(strength);
            plot.Series.Add(sets);
            plotView.Model = plot;
        }
    }
}

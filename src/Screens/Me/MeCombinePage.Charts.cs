using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Globalization;

#if __IOS__ || __ANDROID__
using SolmeVel.Constants;
#endif
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVel.Resx;
using Microsoft.AppCenter.Crashes;
using OxyPlot;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolmeVel.Screens;
using FFImageLoading.Forms;
using System.Diagnostics;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Plugin.Connectivity;
using SolmeVel.Constants;
using SolmeVelWebApiSharedModel;
using Newtonsoft.Json;
using OxyPlot.Series;
using Rg.Plugins.Popup.Extensions;
using OxyPlot.Axes;
using Acr.UserDialogs;
using Plugin.LatestVersion;



namespace SolmeVel.Screens.Me
{
    public partial class MeCombinePage : SolmeVelPage
    {
        private async Task ShowChart(GetUserWorkoutLogAverageResponse workoutLogAverage)
        {
            try
            {
                LblSetsProgress.Text = "";

                if (chartWidth == -1)
                    chartWidth = plotView.Width;

                DatePicker.Items.Clear();
                DatePicker.Items.Add(AppResources.Last3Workouts);
                DatePicker.SelectedIndex = 0;
                ExericsesPicker.Items.Clear();
                ExericsesPicker.Items.Add(AppResources.AverageOfAllRecentExercises);
                ExericsesPicker.SelectedIndex = 0;
                GridChart.RowDefinitions = new RowDefinitionCollection();
                ColumnDefinitionCollection columnDefinitionCollection = new ColumnDefinitionCollection();

                GridChart.HeightRequest = 175;

                var columnDef = new ColumnDefinition();
                var columnDef2 = new ColumnDefinition();
                columnDef.Width = new GridLength(chartWidth == -1 ? 0 : chartWidth, GridUnitType.Star);
                columnDef2.Width = new GridLength(chartWidth == -1 ? 0 : chartWidth, GridUnitType.Star);

                columnDefinitionCollection.Add(columnDef);
                columnDefinitionCollection.Add(columnDef2);

                GridChart.Children.Add(plotScroll1, 0, 0);
                GridChart.Children.Add(plotScroll2, 1, 0);

                if (chartWidth != -1)
                {
                    plotView.WidthRequest = chartWidth;
                    plotViewVolume.WidthRequest = chartWidth;
                }

                plotView.HorizontalOptions = LayoutOptions.FillAndExpand;
                plotViewVolume.HorizontalOptions = LayoutOptions.FillAndExpand;

                if (!workoutLogAverage.Averages.Any())
                {
                  
                    plotView.IsVisible = true;
                    plotViewVolume.IsVisible = true;

                    plotScroll1.IsVisible = true;

                    plotScroll2.IsVisible = true;

                    var model = new PlotModel()
                    {
                        Title = AppResources.TryaWorkoutToSee,
                        TitleFontSize = 13,
                        TitleFontWeight = 700,
                        TitleColor = OxyColor.Parse("#23253A"),
                        Background = OxyColors.Transparent,
                        PlotAreaBackground = OxyColors.Transparent,
                        PlotAreaBorderColor = OxyColor.Parse("#23253A"),
                        LegendTextColor = OxyColor.Parse("#23253A"),
                        LegendPosition = LegendPosition.RightMiddle,
                        LegendOrientation = LegendOrientation.Vertical,
                        LegendPadding = 20,

                    };


                    var xAxisMaxStrenght = new LinearAxis
                    {
                        Position = AxisPosition.Left,
                        Minimum = 10,
                        Maximum = 20,
                        AxislineColor = OxyColors.Blue,
                        ExtraGridlineColor = OxyColors.Blue,
                        MajorGridlineColor = OxyColors.Blue,
                        MinorGridlineColor = OxyColors.Blue,
                        TextColor = OxyColors.Blue,
                        TicklineColor = OxyColors.Blue,
                        TitleColor = OxyColors.Blue,
                        TickStyle = TickStyle.None
                    };
                    xAxisMaxStrenght.IsAxisVisible = false;
                    var xAxis2MaxStrenght = new LinearAxis
                    {
                        Position = AxisPosition.Bottom,
                        AxislineColor = OxyColor.Parse("#23253A"),
                        ExtraGridlineColor = OxyColors.Transparent,
                        MajorGridlineColor = OxyColors.Transparent,
                        MinorGridlineColor = OxyColors.Transparent,
                        TextColor = OxyColor.Parse("#23253A"),
                        TicklineColor = OxyColor.Parse("#23253A"),
                        TitleColor = OxyColor.Parse("#23253A")
                    };

                   
                    xAxis2MaxStrenght.LabelFormatter = _formatter;
                    xAxis2MaxStrenght.MinimumPadding = 1.0;
                    xAxis2MaxStrenght.IsPanEnabled = false;
                    xAxis2MaxStrenght.IsZoomEnabled = false;
                    xAxis2MaxStrenght.Minimum = 0.5;
                    xAxis2MaxStrenght.Maximum = 3.5;
                    IndexToDateLabel.Clear();
                    IndexToDateLabel.Add(xAxis2MaxStrenght.Minimum, "");
                    IndexToDateLabel.Add(xAxis2MaxStrenght.Maximum, "");

                    xAxisMaxStrenght.IsPanEnabled = false;
                    xAxisMaxStrenght.IsZoomEnabled = false;

                    model.Axes.Add(xAxisMaxStrenght);
                    model.Axes.Add(xAxis2MaxStrenght);
                    plotView.Model = model;
                  

                    plotViewVolume.IsVisible = true;
                    var model2 = new PlotModel()
                    {
                        Title = AppResources.YourProgressInThisChart,
                        TitleFontSize = 13,
                        TitleFontWeight = 700,
                        TitleColor = OxyColor.Parse("#23253A"),
                        Background = OxyColors.Transparent,
                        PlotAreaBackground = OxyColors.Transparent,
                        PlotAreaBorderColor = OxyColor.Parse("#23253A"),
                        LegendTextColor = OxyColor.Parse("#23253A"),
                        LegendPosition = LegendPosition.RightMiddle,
                        LegendOrientation = LegendOrientation.Vertical,
                        LegendPadding = 20,

                    };

                    var xAxisMaxStrenght1 = new LinearAxis
                    {
                        Position = AxisPosition.Left,
                        Minimum = 10,
                        Maximum = 20,
                        AxislineColor = OxyColors.Blue,
                        ExtraGridlineColor = OxyColors.Blue,
                        MajorGridlineColor = OxyColors.Blue,
                        MinorGridlineColor = OxyColors.Blue,
                        TextColor = OxyColors.Blue,
                        TicklineColor = OxyColors.Blue,
                        TitleColor = OxyColors.Blue,
                        TickStyle = TickStyle.None
                    };
                    xAxisMaxStrenght1.IsAxisVisible = false;
                    var xAxis2MaxStrenght1 = new LinearAxis
                    {
                        Position = AxisPosition.Bottom,
                        AxislineColor = OxyColor.Parse("#23253A"),
                        ExtraGridlineColor = OxyColors.Transparent,
                        MajorGridlineColor = OxyColors.Transparent,
                        MinorGridlineColor = OxyColors.Transparent,
                        TextColor = OxyColor.Parse("#23253A"),
                        TicklineColor = OxyColor.Parse("#23253A"),
                        TitleColor = OxyColor.Parse("#23253A")
                    };


                    xAxis2MaxStrenght1.LabelFormatter = _formatter;
                    xAxis2MaxStrenght1.MinimumPadding = 1.0;
                    xAxis2MaxStrenght1.IsPanEnabled = false;
                    xAxis2MaxStrenght1.IsZoomEnabled = false;
                    xAxis2MaxStrenght1.Minimum = 0.5;
                    xAxis2MaxStrenght1.Maximum = 3.5;
                    IndexToDateLabel.Clear();
                    IndexToDateLabel.Add(xAxis2MaxStrenght1.Minimum, "");
                    IndexToDateLabel.Add(xAxis2MaxStrenght1.Maximum, "");
                    xAxisMaxStrenght1.IsPanEnabled = false;
                    xAxisMaxStrenght1.IsZoomEnabled = false;

                    model2.Axes.Add(xAxisMaxStrenght1);
                    model2.Axes.Add(xAxis2MaxStrenght1); ;

                    plotViewVolume.Model = model2;

                    LblSetsProgress.Text = "";
                    this.LblProgress.Text = ""; 
                    if (workoutLogAverage.AllExercises.Any())
                    {
                        ExericsesPicker.Items.Clear();
                        ExericsesPicker.Items.Add(AppResources.AverageOfAllRecentExercises);
                        ExericsesPicker.SelectedIndex = 0;
                        try
                        {
                            ExercisesLabelToID = new Dictionary<string, long>();
                            foreach (var exercice in workoutLogAverage.AllExercises)
                            {
                                if (ExericsesPicker.Items.Count(i => i == exercice.Label) == 0)
                                    ExericsesPicker.Items.Add(exercice.Label);
                                if (!ExercisesLabelToID.ContainsKey(exercice.Label))
                                    ExercisesLabelToID.Add(exercice.Label, exercice.Id);
                            }
                        }
                        catch (Exception) { }
                    }
                }
                else
                {
                     

                    plotView.IsVisible = true;
                     
                    plotViewVolume.IsVisible = true;

                    plotScroll1.IsVisible = true;
                     
                    plotScroll2.IsVisible = true;

                    try
                    {
                        if (workoutLogAverage == null || !workoutLogAverage.Averages.Any())
                        {
                            try
                            {
                                plotView.IsVisible = true;
                           

                                var model3 = new PlotModel()
                                {

                                    Title = AppResources.TryaWorkoutToSee,
                                    TitleFontSize = 13,
                                    TitleFontWeight = 700,
                                    TitleColor = OxyColor.Parse("#23253A"),
                                    Background = OxyColors.Transparent,
                                    PlotAreaBackground = OxyColors.Transparent,
                                    PlotAreaBorderColor = OxyColor.Parse("#23253A"),
                                    LegendTextColor = OxyColor.Parse("#23253A"),
                                    LegendPosition = LegendPosition.RightMiddle,
                                    LegendOrientation = LegendOrientation.Vertical,
                                    LegendPadding = 20,

                                };
                                var xAxisMaxStrenght = new LinearAxis
                                {
                                    Position = AxisPosition.Left,
                                    Minimum = 10,
                                    Maximum = 20,
                                    AxislineColor = OxyColors.Blue,
                                    ExtraGridlineColor = OxyColors.Blue,
                                    MajorGridlineColor = OxyColors.Blue,
                                    MinorGridlineColor = OxyColors.Blue,
                                    TextColor = OxyColors.Blue,
                                    TicklineColor = OxyColors.Blue,
                                    TitleColor = OxyColors.Blue,
                                    TickStyle = TickStyle.None
                                };
                                xAxisMaxStrenght.IsAxisVisible = false;
                                var xAxis2MaxStrenght = new LinearAxis
                                {
                                    Position = AxisPosition.Bottom,
                                    AxislineColor = OxyColor.Parse("#23253A"),
                                    ExtraGridlineColor = OxyColor.Parse("#23253A"),
                                    MajorGridlineColor = OxyColor.Parse("#23253A"),
                                    MinorGridlineColor = OxyColor.Parse("#23253A"),
                                    TextColor = OxyColor.Parse("#23253A"),
                                    TicklineColor = OxyColor.Parse("#23253A"),
                                    TitleColor = OxyColor.Parse("#23253A")
                                };
                                xAxis2MaxStrenght.LabelFormatter = _formatter;
                                xAxis2MaxStrenght.MinimumPadding = 1.0;
                                xAxis2MaxStrenght.IsPanEnabled = false;
                                xAxis2MaxStrenght.IsZoomEnabled = false;
                                xAxis2MaxStrenght.Minimum = 0.5;
                                xAxis2MaxStrenght.Maximum = 3.5;
                                IndexToDateLabel.Clear();
                                IndexToDateLabel.Add(xAxis2MaxStrenght.Minimum, "");
                                IndexToDateLabel.Add(xAxis2MaxStrenght.Maximum, "");

                                xAxisMaxStrenght.IsPanEnabled = false;
                                xAxisMaxStrenght.IsZoomEnabled = false;
                                model3.Axes.Add(xAxisMaxStrenght);
                                model3.Axes.Add(xAxis2MaxStrenght);
                                plotView.Model = model3;
                               

                                plotViewVolume.IsVisible = true;
                                var model4 = new PlotModel()
                                {

                                    Title = AppResources.YourProgressInThisChart,
                                    TitleFontSize = 13,
                                    TitleFontWeight = 700,
                                    TitleColor = OxyColor.Parse("#23253A"),
                                    Background = OxyColors.Transparent,
                                    PlotAreaBackground = OxyColors.Transparent,
                                    PlotAreaBorderColor = OxyColor.Parse("#23253A"),
                                    LegendTextColor = OxyColor.Parse("#23253A"),
                                    LegendPosition = LegendPosition.RightMiddle,
                                    LegendOrientation = LegendOrientation.Vertical,
                                    LegendPadding = 20,

                                };

                                var xAxisMaxStrenght1 = new LinearAxis
                                {
                                    Position = AxisPosition.Left,
                                    Minimum = 10,
                                    Maximum = 20,
                                    AxislineColor = OxyColors.Blue,
                                    ExtraGridlineColor = OxyColors.Blue,
                                    MajorGridlineColor = OxyColors.Blue,
                                    MinorGridlineColor = OxyColors.Blue,
                                    TextColor = OxyColors.Blue,
                                    TicklineColor = OxyColors.Blue,
                                    TitleColor = OxyColors.Blue,
                                    TickStyle = TickStyle.None
                                };
                                xAxisMaxStrenght1.IsAxisVisible = false;
                                var xAxis2MaxStrenght1 = new LinearAxis
                                {
                                    Position = AxisPosition.Bottom,
                                    AxislineColor = OxyColor.Parse("#23253A"),
                                    ExtraGridlineColor = OxyColor.Parse("#23253A"),
                                    MajorGridlineColor = OxyColor.Parse("#23253A"),
                                    MinorGridlineColor = OxyColor.Parse("#23253A"),
                                    TextColor = OxyColor.Parse("#23253A"),
                                    TicklineColor = OxyColor.Parse("#23253A"),
                                    TitleColor = OxyColor.Parse("#23253A")
                                };
                                xAxis2MaxStrenght1.LabelFormatter = _formatter;
                                xAxis2MaxStrenght1.MinimumPadding = 1.0;
                                xAxis2MaxStrenght1.IsPanEnabled = false;
                                xAxis2MaxStrenght1.IsZoomEnabled = false;
                                xAxis2MaxStrenght1.Minimum = 0.5;
                                xAxis2MaxStrenght1.Maximum = 3.5;

                                IndexToDateLabel.Clear();
                                IndexToDateLabel.Add(xAxis2MaxStrenght1.Minimum, "");
                                IndexToDateLabel.Add(xAxis2MaxStrenght1.Maximum, "");
                                xAxisMaxStrenght1.IsPanEnabled = false;
                                xAxisMaxStrenght1.IsZoomEnabled = false;

                                model4.Axes.Add(xAxisMaxStrenght1);
                                model4.Axes.Add(xAxis2MaxStrenght1);
                                plotViewVolume.Model = model4;


                                return;
                            }
                            catch (Exception exp)
                            {
                                return;
                            }
                        }

                        plotView.IsVisible = true;
                       
                        PlotModel model = new PlotModel()
                        {

                            Title = AppResources.MaxStrengthCapital,
                            TitleFontSize = 13,
                            TitleFontWeight = 700,
                            TitleColor = OxyColor.Parse("#23253A"),
                            Background = OxyColors.Transparent,
                            PlotAreaBackground = OxyColors.Transparent,
                            PlotAreaBorderColor = OxyColor.Parse("#23253A"),
                            LegendPlacement = LegendPlacement.Outside,
                            LegendTextColor = OxyColor.Parse("#23253A"),
                            LegendPosition = LegendPosition.BottomCenter,
                            LegendOrientation = LegendOrientation.Horizontal,
                            LegendLineSpacing = 5,
                            IsLegendVisible = true,

                        };
                        bool inKg = (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? true : false);

                        if (workoutLogAverage.AllExercises != null)
                        {
                            ExericsesPicker.Items.Clear();
                            ExericsesPicker.Items.Add(AppResources.AverageOfAllRecentExercises);
                            ExericsesPicker.SelectedIndex = 0;
                            ExercisesLabelToID = new Dictionary<string, long>();
                            try
                            {
                                foreach (var exercice in workoutLogAverage.AllExercises)
                                {
                                    if (ExericsesPicker.Items.Count(i => i == exercice.Label) == 0)
                                        ExericsesPicker.Items.Add(exercice.Label);
                                    if (!ExercisesLabelToID.ContainsKey(exercice.Label))
                                        ExercisesLabelToID.Add(exercice.Label, exercice.Id);
                                }
                            }
                            catch (Exception)
                            { }
                        } else
                        {
                            ExericsesPicker.Items.Clear();
                            ExericsesPicker.Items.Add(AppResources.AverageOfAllRecentExercises);
                            ExericsesPicker.SelectedIndex = 0;
                        }

                        try
                        {

                            var minK = (double)workoutLogAverage.Averages.Min(a => inKg ? a.Average.Kg : a.Average.Lb) - 100; ;
                            var maxK = (double)workoutLogAverage.Averages.Max(a => inKg ? a.Average.Kg : a.Average.Lb) + 100; ;
                            if (workoutLogAverage.Sets != null && workoutLogAverage.Sets.Count > 0)
                            {
                                minK = Math.Min((double)workoutLogAverage.Averages.Min(a => inKg ? a.Average.Kg : a.Average.Lb) - 100, (double)(workoutLogAverage.Sets.Min() - 100));
                                maxK = Math.Max((double)workoutLogAverage.Averages.Max(a => inKg ? a.Average.Kg : a.Average.Lb) + 100, (double)(workoutLogAverage.Sets.Max() + 100));
                            }
                            var xAxisMaxStrenght = new LinearAxis
                            {
                                Position = AxisPosition.Left,
                                Minimum = minK,
                                Maximum = maxK,
                                AxislineColor = OxyColors.Blue,
                                ExtraGridlineColor = OxyColors.Blue,
                                MajorGridlineColor = OxyColors.Blue,
                                MinorGridlineColor = OxyColors.Blue,
                                TextColor = OxyColors.Blue,
                                TicklineColor = OxyColors.Blue,
                                TitleColor = OxyColors.Blue,
                                TickStyle = TickStyle.None
                            };
                            xAxisMaxStrenght.IsAxisVisible = false;
                            var xAxis2MaxStrenght = new LinearAxis
                            {
                                Position = AxisPosition.Bottom,
                                AxislineColor = OxyColor.Parse("#23253A"),
                                ExtraGridlineColor = OxyColor.Parse("#23253A"),
                                MajorGridlineColor = OxyColor.Parse("#23253A"),
                                MinorGridlineColor = OxyColor.Parse("#23253A"),
                                TextColor = OxyColor.Parse("#23253A"),
                                TicklineColor = OxyColor.Parse("#23253A"),
                                TitleColor = OxyColor.Parse("#23253A"),
                                FontSize = 12,
                                MinimumMajorStep = 0.3,
                                MinorStep = 0.5,
                                MajorStep = 0.5
                            };
                            xAxis2MaxStrenght.LabelFormatter = _formatter;
                            xAxis2MaxStrenght.MinimumPadding = 0.05;
                            xAxis2MaxStrenght.MaximumPadding = 0.1;
                            xAxis2MaxStrenght.IsPanEnabled = false;
                            xAxis2MaxStrenght.IsZoomEnabled = false;
                            xAxis2MaxStrenght.Minimum = 0.5;
                            xAxis2MaxStrenght.Maximum = 3.5;
                            IndexToDateLabel.Clear();
                            IndexToDateLabel.Add(xAxis2MaxStrenght.Minimum, "");
                            IndexToDateLabel.Add(xAxis2MaxStrenght.Maximum, "");

                            xAxisMaxStrenght.IsPanEnabled = false;
                            xAxisMaxStrenght.IsZoomEnabled = false;

                            model.Axes.Add(xAxisMaxStrenght);
                            model.Axes.Add(xAxis2MaxStrenght);
                        }
                        catch (Exception)
                        {

                        }
                        var oneRMLineSerie = new LineSeries() { 
                            Color = OxyColor.Parse("#38418C"), 
                            TextColor = OxyColor.Parse("#38418C"),
                            LabelFormatString = "{1:0}", 
                            FontSize = 15, 
                            MarkerType = OxyPlot.MarkerType.Circle, 
                            MarkerSize = 6, 
                            MarkerStroke = OxyColor.Parse("#38418C"), 
                            MarkerFill = OxyColor.Parse("#38418C"), 
                            MarkerStrokeThickness = 1 };

                        int x = 1;
                       
                        if (workoutLogAverage.Averages.Count > 2)
                        {
                            foreach (var item in workoutLogAverage.Averages.OrderBy(a => a.Date).Take(3))
                            {
                                oneRMLineSerie.Points.Add(new DataPoint(x, Convert.ToDouble(inKg ? item.Average.Kg : item.Average.Lb)));

                                ++x;
                            }
                        } else
                            if (workoutLogAverage.Averages.Count == 2)
                        {
                            x = 2;
                            oneRMLineSerie.Points.Add(new DataPoint(1, 0));
                            foreach (var item in workoutLogAverage.Averages.OrderBy(a => a.Date).Take(2))
                            {
                                oneRMLineSerie.Points.Add(new DataPoint(x, Convert.ToDouble(inKg ? item.Average.Kg : item.Average.Lb)));

                                ++x;
                            }
                        } else
                        {
                            x = 3;
                            foreach (var item in workoutLogAverage.Averages.OrderBy(a => a.Date).Take(3))
                            {
                                oneRMLineSerie.Points.Add(new DataPoint(x, Convert.ToDouble(inKg ? item.Average.Kg : item.Average.Lb)));

                                x--;
                            }

                            if (x > 0)
                                for (int i = x; i > 0; i--)
                                    oneRMLineSerie.Points.Add(new DataPoint(i, 0));
                        }

                        x = 1;
                        var setsSeries = new LineSeries() { 
                            Color = OxyColor.Parse("#5DD397"), 
                            LabelFormatString = "{1:0}",
                            FontSize = 15,
                          TextColor = OxyColor.Parse("#5DD397"),
                            LineStyle = LineStyle.Dash,
                            MarkerType = OxyPlot.MarkerType.Diamond, 
                            MarkerSize = 6, 
                            MarkerStroke = OxyColor.Parse("#5DD397"), 
                            MarkerFill = OxyColor.Parse("#5DD397"), 
                            MarkerStrokeThickness = 1 };

                        if (workoutLogAverage.Sets != null)
                        {
                            workoutLogAverage.Sets.Reverse();
                            workoutLogAverage.SetsDate.Reverse();
                            IndexToDateLabel.Clear();
                            foreach (var set in workoutLogAverage.Sets)
                            {
                                setsSeries.Points.Add(new DataPoint(x, Convert.ToDouble(set)));

                                IndexToDateLabel.Add(x, workoutLogAverage.SetsDate[(x - 1)].ToLocalTime().ToString("MMM dd", CultureInfo.InvariantCulture));
                                x++;

                            }
                        }
                        model.Series.Add(oneRMLineSerie);

                        plotView.Model = model;

                        var l = workoutLogAverage.Averages.OrderBy(a => a.Date).ToList()[workoutLogAverage.Averages.Count - 1];

                        var lastWork = inKg ? Math.Round(l.Average.Kg, 2) + " kg" : Math.Round(l.Average.Lb, 2) + " lbs";
                        LblProgress.Text = "";

                        LblProgress.Text += AppResources.MaxStrength + ": " + (lastWork).ReplaceWithDot();
                        if (workoutLogAverage.Averages.Count > 1)
                        {
                            var l2 = workoutLogAverage.Averages.OrderBy(a => a.Date).ToList()[workoutLogAverage.Averages.Count - 2];
                            decimal percWeight = (l.Average.Kg - l2.Average.Kg) * 100 / l.Average.Kg;
                            LblProgress.Text +=
                               (string.Format(" ({0}{1:0.00}%)", percWeight > 0 ? "+" : "", percWeight.ToString("0.00"))).ReplaceWithDot();

                        }

                        if (workoutLogAverage.Sets != null && workoutLogAverage.Sets.Count > 1)
                        {

                            var l1 = workoutLogAverage.Sets[(workoutLogAverage.Sets.Count - 1)];
                            var l2 = workoutLogAverage.Sets[(workoutLogAverage.Sets.Count - 2)];


                            try
                            {
                                decimal setsperc = (l1 - l2) * 100 / l2;
                                string sign = setsperc > 0 ? "+" : "";
                                LblSetsProgress.Text += string.Format("{0}: {1} ({2}{3}%)",
                               AppResources.WorkSetsLastSevenDays, l1, sign,
                               setsperc.ToString("0.00")).ReplaceWithDot();

                            }
                            catch (Exception exp1)
                            {

                            }


                        }

                        plotViewVolume.IsVisible = true;
                        PlotModel model2 = new PlotModel()
                        {

                            Title = AppResources.WorkSetsCapital,
                            TitleFontSize = 13,
                            TitleFontWeight = 700,
                            TitleColor = OxyColor.Parse("#23253A"),
                            Background = OxyColors.Transparent,
                            PlotAreaBackground = OxyColors.Transparent,
                            PlotAreaBorderColor = OxyColor.Parse("#23253A"),
                            LegendPlacement = LegendPlacement.Outside,
                            LegendTextColor = OxyColor.Parse("#23253A"),
                            LegendPosition = LegendPosition.BottomCenter,
                            LegendOrientation = LegendOrientation.Horizontal,
                            LegendLineSpacing = 5,
                            IsLegendVisible = true,
                        };
                        try
                        {
                            var mM = (double)workoutLogAverage.Averages.Min(a => inKg ? a.Average.Kg : a.Average.Lb) - 100; ;

                             var MX = (double)workoutLogAverage.Averages.Max(a => inKg ? a.Average.Kg : a.Average.Lb) + 100; ;
                            if (workoutLogAverage.Sets != null && workoutLogAverage.Sets.Count > 0)
                            {
                                mM = Math.Min((double)workoutLogAverage.Averages.Min(a => inKg ? a.Average.Kg : a.Average.Lb) - 100, (double)(workoutLogAverage.Sets.Min() - 100));
                                MX = Math.Max((double)workoutLogAverage.Averages.Max(a => inKg ? a.Average.Kg : a.Average.Lb) + 100, (double)(workoutLogAverage.Sets.Max() + 100));
                            }
                            var xAxisMaxStrenght = new LinearAxis
                            {
                                Position = AxisPosition.Left,
                                Minimum = mM,
                                Maximum = MX,
                                AxislineColor = OxyColors.Blue,
                                ExtraGridlineColor = OxyColors.Blue,
                                MajorGridlineColor = OxyColors.Blue,
                                MinorGridlineColor = OxyColors.Blue,
                                TextColor = OxyColors.Blue,
                                TicklineColor = OxyColors.Blue,
                                TitleColor = OxyColors.Blue,
                                TickStyle = TickStyle.None
                            };
                            xAxisMaxStrenght.IsAxisVisible = false;
                            var xAxis2MaxStrenght = new LinearAxis
                            {
                                Position = AxisPosition.Bottom,
                                AxislineColor = OxyColor.Parse("#23253A"),
                                ExtraGridlineColor = OxyColor.Parse("#23253A"),
                                MajorGridlineColor = OxyColor.Parse("#23253A"),
                                MinorGridlineColor = OxyColor.Parse("#23253A"),
                                TextColor = OxyColor.Parse("#23253A"),
                                TicklineColor = OxyColor.Parse("#23253A"),
                                TitleColor = OxyColor.Parse("#23253A"),
                                MinimumMajorStep = 0.3,
                                MinorStep = 0.5,
                                MajorStep = 0.5
                            };
                            xAxis2MaxStrenght.LabelFormatter = _formatter;
                            xAxis2MaxStrenght.MinimumPadding = 1.0;
                            xAxis2MaxStrenght.IsPanEnabled = false;
                            xAxis2MaxStrenght.IsZoomEnabled = false;
                            xAxis2MaxStrenght.Minimum = 0.5;
                            xAxis2MaxStrenght.Maximum = 3.5;
                            IndexToDateLabel2.Clear();
                            IndexToDateLabel2.Add(xAxis2MaxStrenght.Minimum, "");
                            IndexToDateLabel2.Add(xAxis2MaxStrenght.Maximum, "");

                            xAxisMaxStrenght.IsPanEnabled = false;
                            xAxisMaxStrenght.IsZoomEnabled = false;

                            model2.Axes.Add(xAxisMaxStrenght);
                            model2.Axes.Add(xAxis2MaxStrenght);
                        }
                        catch (Exception)
                        {

                        }

                        var oneRMLineSerie2 = new LineSeries()
                        {
                            Color = OxyColor.Parse("#38418C"),
                            TextColor = OxyColor.Parse("#38418C"),
                            LabelFormatString = "{1:0}",
                            FontSize = 15,
                            MarkerType = OxyPlot.MarkerType.Circle,
                            MarkerSize = 6,
                            MarkerStroke = OxyColor.Parse("#38418C"),
                            MarkerFill = OxyColor.Parse("#38418C"),
                            MarkerStrokeThickness = 1
                        };

                        x = 1;
                        
                        if (workoutLogAverage.Averages.Count > 2)
                        {
                            foreach (var item in workoutLogAverage.Averages.OrderBy(a => a.Date).Take(3))
                            {
                                oneRMLineSerie2.Points.Add(new DataPoint(x, Convert.ToDouble(inKg ? item.Average.Kg : item.Average.Lb)));

                                ++x;
                            }
                        }
                        else
                        if (workoutLogAverage.Averages.Count == 2)
                        {
                            x = 2;
                            oneRMLineSerie2.Points.Add(new DataPoint(1, 0));
                            foreach (var item in workoutLogAverage.Averages.OrderBy(a => a.Date).Take(2))
                            {
                                oneRMLineSerie2.Points.Add(new DataPoint(x, Convert.ToDouble(inKg ? item.Average.Kg : item.Average.Lb)));

                                ++x;
                            }
                        }
                        else
                        {
                            x = 3;
                            foreach (var item in workoutLogAverage.Averages.OrderBy(a => a.Date).Take(3))
                            {
                                oneRMLineSerie2.Points.Add(new DataPoint(x, Convert.ToDouble(inKg ? item.Average.Kg : item.Average.Lb)));

                                x--;
                            }

                            if (x > 0)
                                for (int i = x; i > 0; i--)
                                    oneRMLineSerie2.Points.Add(new DataPoint(i, 0));
                        }

                        x = 1;
                        var setsSeries2 = new LineSeries()
                        {
                            Color = OxyColor.Parse("#5DD397"),
                            LabelFormatString = "{1:0}",
                            FontSize = 15,
                            TextColor = OxyColor.Parse("#5DD397"),
                            LineStyle = LineStyle.Dash,
                            MarkerType = OxyPlot.MarkerType.Diamond,
                            MarkerSize = 6,
                            MarkerStroke = OxyColor.Parse("#5DD397"),
                            MarkerFill = OxyColor.Parse("#5DD397"),
                            MarkerStrokeThickness = 1
                        };

                        if (workoutLogAverage.Sets != null)
                        {
                            IndexToDateLabel2.Clear();
                            foreach (var set in workoutLogAverage.Sets)
                            {
                                setsSeries2.Points.Add(new DataPoint(x, Convert.ToDouble(set)));

                                IndexToDateLabel2.Add(x, workoutLogAverage.SetsDate[(x - 1)].ToLocalTime().ToString("MM/dd", CultureInfo.InvariantCulture));
                                x++;

                            }
                        }
                        model2.Series.Add(setsSeries2);
                        plotViewVolume.Model = model2;

                        if (workoutLogAverage.Sets != null)
                        {
                            workoutLogAverage.Sets.Reverse();
                            workoutLogAverage.SetsDate.Reverse();
                        }

                    }
                    catch (Exception exc)
                    {
                        Dictionary<string, string> propert = new Dictionary<string, string>();
                        propert.Add("HistoryPage_ChartPage", exc.StackTrace ?? "");
                        Crashes.TrackError(exc, propert);
                    }

                }
            }
            catch (Exception exc)
            {
                Dictionary<string, string> propert = new Dictionary<string, string>();
                propert.Add("HistoryPage_ChartPage", exc.StackTrace ?? "");
                Crashes.TrackError(exc, propert);
            }
        }



    }
}

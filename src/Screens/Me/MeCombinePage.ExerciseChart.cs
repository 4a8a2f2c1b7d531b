/*
 * Builds the two exercise charts on the Me page: a strength chart of per-date averages and a
 * work-sets chart, both drawn with OxyPlot. GetChart sends a request through
 * SolmeVelRestClient.Instance and uses the period's whole-day count to choose the request shape
 * and the endpoint. With no averages it shows placeholder charts that have hidden axes and no
 * series. Otherwise it builds one line series per chart and switches GridChart between a
 * side-by-side layout and a stacked layout depending on the point count. Both paths refill the
 * shared IndexToDateLabel map, and the data path also refills IndexToDateLabel2; these are keyed
 * by x position and set next to _formatter on each bottom axis.
 */
using System;
using System.Linq;
using SolmeVel.Resx;
using System.Collections.Generic;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xamarin.Forms;
using DataPoint = OxyPlot.DataPoint;
using System.Globalization;
using Microsoft.AppCenter.Crashes;
using FFImageLoading.Transformations;
using FFImageLoading.Forms;
using FFImageLoading;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms.Xaml;
using SolmeVel.Layout;

namespace SolmeVel.Screens.Me
{
    public partial class MeCombinePage : SolmeVelPage
    {
        /// <summary>
        /// Loads averages for one exercise over a period and rebuilds both plot models and the grid
        /// layout around them. Because the method is async void, callers cannot await it or see its
        /// exceptions. Any failure in the body ends in the outer catch, which reports it to App
        /// Center rather than letting it escape.
        /// </summary>
        private async void GetChart(long exerciseId, TimeSpan period)
        {
            try
            {
                // Only the whole-day part of the period counts. A 12-hour span has TotalDays 0.5,
                // which casts to 0, so it gets a request with no PeriodSinceToday. A 30-day span
                // sets PeriodSinceToday to 30 days.
                var request = (int)period.TotalDays != 0 ? new SolmeVelWebApiSharedModel.GetUserWorkoutLogAverageForExerciseRequest
                {
                    ExerciseId = exerciseId,
                    PeriodSinceToday = period
                } : new SolmeVelWebApiSharedModel.GetUserWorkoutLogAverageForExerciseRequest
                {
                    ExerciseId = exerciseId,
                };

                // The same zero-day test chooses the endpoint. Zero whole days calls the plain
                // averages endpoint, and any other value calls the ForPeriod variant with the
                // request built above.
                var data = (int)period.TotalDays == 0 ? await SolmeVelRestClient.Instance.GetUserWorkoutLogAverageForExercise(request) : await SolmeVelRestClient.Instance.GetUserWorkoutLogAverageForExerciseForPeriod(request);

                // A null response or an empty Averages list leads to the placeholder charts.
                // Everything after the else relies on at least one average, because Min and Max
                // over an empty sequence would throw.
                if (data == null || !data.Averages.Any())
                {
                    plotView.IsVisible = true;
                    plotViewVolume.IsVisible = true;
                    plotScroll1.IsVisible = true;
                    plotScroll2.IsVisible = true;
                    // The placeholder uses the side-by-side arrangement. Row definitions are
                    // cleared, the height is set to 175, and plotScroll1 and plotScroll2 go into
                    // columns 0 and 1 of the first row.
                    GridChart.RowDefinitions = new RowDefinitionCollection();
                    var columns = new ColumnDefinitionCollection();
                    GridChart.HeightRequest = 175;
                    ColumnDefinition colDef1 = new ColumnDefinition();
                    ColumnDefinition colDef2 = new ColumnDefinition();
                    // Both columns get the same star weight, so they split the grid evenly. For
                    // example, a grid 360 wide gives each column a weight of 180, which is a 1:1
                    // share.
                    colDef1.Width = new GridLength(GridChart.Width / 2, GridUnitType.Star);
                    colDef2.Width = new GridLength(GridChart.Width / 2, GridUnitType.Star);
                    columns.Add(colDef1);
                    columns.Add(colDef2);
                    GridChart.Children.Add(plotScroll1, 0, 0);
                    GridChart.Children.Add(plotScroll2, 1, 0);
                    // Each plot view asks for half of the grid's current width, to match the two
                    // equal columns.
                    plotView.WidthRequest = GridChart.Width / 2;
                    plotViewVolume.WidthRequest = GridChart.Width / 2;
                    plotView.HorizontalOptions = LayoutOptions.FillAndExpand;
                    plotViewVolume.HorizontalOptions = LayoutOptions.FillAndExpand;
                    plotView.IsVisible = true;
                    // The placeholder strength chart shows no series; its title carries the prompt
                    // text in place of data.
                    var myPlot = new PlotModel
                    {
                        Title = AppResources.TryaWorkoutToSee,
                        TitleFontSize = 13,
                        TitleFontWeight = 700,
                        TitleColor = OxyColors.Blue,
                        Background = OxyColors.Transparent,
                        PlotAreaBackground = OxyColors.Transparent,
                        PlotAreaBorderColor = OxyColors.Blue,
                        LegendTextColor = OxyColors.Blue,
                        LegendPosition = LegendPosition.RightMiddle,
                        LegendOrientation = LegendOrientation.Vertical,
                        LegendPadding = 20,
                    };
                    // The hidden left axis has a fixed 10 to 20 range. No series is drawn, so this
                    // only gives the plot area a vertical scale.
                    var valueAxisBlank = new LinearAxis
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
                    valueAxisBlank.IsAxisVisible = false;
                    // The bottom axis spans 0.5 to 3.5, the same window the data path uses for a
                    // three-point view. Pan and zoom are turned off so the empty frame stays
                    // fixed.
                    var valueAxisBlank1 = new LinearAxis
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
                    valueAxisBlank1.LabelFormatter = _formatter;
                    valueAxisBlank1.MinimumPadding = 1;
                    valueAxisBlank1.IsPanEnabled = false;
                    valueAxisBlank1.IsZoomEnabled = false;
                    valueAxisBlank1.Minimum = 0.5;
                    valueAxisBlank1.Maximum = 3.5;
                    // The map is cleared, then blank labels are placed at both axis ends. This
                    // keeps date labels from a previous exercise from appearing on this empty
                    // axis.
                    IndexToDateLabel.Clear();
                    IndexToDateLabel.Add(valueAxisBlank1.Minimum, "");
                    IndexToDateLabel.Add(valueAxisBlank1.Maximum, "");
                    valueAxisBlank.IsPanEnabled = false;
                    valueAxisBlank.IsZoomEnabled = false;
                    myPlot.Axes.Add(valueAxisBlank);
                    myPlot.Axes.Add(valueAxisBlank1);
                    plotView.Model = myPlot;
                    plotViewVolume.IsVisible = true;
                    // The second placeholder replaces the work-sets chart with its own prompt
                    // title and the same blank axis setup.
                    var myPlotVolume = new PlotModel
                    {
                        Title = AppResources.YourProgressInThisChart,
                        TitleFontSize = 13,
                        TitleFontWeight = 700,
                        TitleColor = OxyColors.Blue,
                        Background = OxyColors.Transparent,
                        PlotAreaBackground = OxyColors.Transparent,
                        PlotAreaBorderColor = OxyColors.Blue,
                        LegendTextColor = OxyColors.Blue,
                        LegendPosition = LegendPosition.RightMiddle,
                        LegendOrientation = LegendOrientation.Vertical,
                        LegendPadding = 20,
                    };
                    var valueAxisBlankVolume = new LinearAxis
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
                    valueAxisBlankVolume.IsAxisVisible = false;
                    var valueAxisBlankVolume1 = new LinearAxis
                    {
                        Position = AxisPosition.Bottom,
                        AxislineColor = OxyColors.Blue,
                        ExtraGridlineColor = OxyColors.Transparent,
                        MajorGridlineColor = OxyColors.Transparent,
                        MinorGridlineColor = OxyColors.Transparent,
                        TextColor = OxyColors.Blue,
                        TicklineColor = OxyColors.Blue,
                        TitleColor = OxyColors.Blue,
                    };
                    valueAxisBlankVolume1.LabelFormatter = _formatter;
                    valueAxisBlankVolume1.MinimumPadding = 1;
                    valueAxisBlankVolume1.IsPanEnabled = false;
                    valueAxisBlankVolume1.IsZoomEnabled = false;
                    valueAxisBlankVolume1.Minimum = 0.5;
                    valueAxisBlankVolume1.Maximum = 3.5;
                    // The volume placeholder clears and refills the same IndexToDateLabel map, so
                    // it ends with the same two blank end entries.
                    IndexToDateLabel.Clear();
                    IndexToDateLabel.Add(valueAxisBlankVolume1.Minimum, "");
                    IndexToDateLabel.Add(valueAxisBlankVolume1.Maximum, "");
                    valueAxisBlankVolume.IsPanEnabled = false;
                    valueAxisBlankVolume.IsZoomEnabled = false;
                    myPlotVolume.Axes.Add(valueAxisBlankVolume);
                    myPlotVolume.Axes.Add(valueAxisBlankVolume1);
                    plotViewVolume.Model = myPlotVolume;
                    // Both progress labels are emptied so no text from an earlier exercise stays
                    // under the empty charts.
                    LblSetsProgress.Text = "";
                    LblProgress.Text = "";
                }
                else
                {
                    // The data path. The views are made visible before the models are built, and
                    // the models are assigned only at the end of this block.
                    plotView.IsVisible = true;
                    plotViewVolume.IsVisible = true;
                    plotScroll1.IsVisible = true;
                    plotScroll2.IsVisible = true;
                    //record value plot
                    var myPlot = new PlotModel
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
                        IsLegendVisible = true
                    };
                    // Only a stored value of exactly "kg" selects kilograms. Any other value,
                    // including a different case, plots the Lb figures.
                    var inKg = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg";

                    // Declared outside the try so the layout step below can change its font size.
                    // The variable stays null if the try fails before the axis is created.
                    LinearAxis dateAxis = null;
                    try
                    {

                        // The y range is the lowest and highest average widened by 100 units. For
                        // averages of 60 and 80 kg, the range is -40 to 180.
                        var maxBefore = (double)data.Averages.Min(a => inKg ? a.Average.Kg : a.Average.Lb) - 100;
                        var maxAfter = (double)data.Averages.Max(a => inKg ? a.Average.Kg : a.Average.Lb) + 100;
                        // When Sets has entries, the range also covers them. For sets of 5 and 10,
                        // the minimum becomes min(-40, -95) = -95, and the maximum stays max(180,
                        // 110) = 180.
                        if (data.Sets != null && data.Sets.Count > 0)
                        {
                            maxBefore = Math.Min((double)data.Averages.Min(a => inKg ? a.Average.Kg : a.Average.Lb) - 100, data.Sets.Min() - 100);
                            maxAfter = Math.Max((double)data.Averages.Max(a => inKg ? a.Average.Kg : a.Average.Lb) + 100, data.Sets.Max() + 100);
                        }

                        // The value axis is hidden and fixed, so the line's own point labels carry
                        // the numbers.
                        var valueAxis = new LinearAxis
                        {
                            Position = AxisPosition.Left,
                            Minimum = maxBefore,
                            Maximum = maxAfter,
                            AxislineColor = OxyColors.Blue,
                            ExtraGridlineColor = OxyColors.Blue,
                            MajorGridlineColor = OxyColors.Blue,
                            MinorGridlineColor = OxyColors.Blue,
                            TextColor = OxyColors.Blue,
                            TicklineColor = OxyColors.Blue,
                            TitleColor = OxyColors.Blue,
                            TickStyle = TickStyle.None
                        };
                        valueAxis.IsAxisVisible = false;
                        // The x axis uses positions 1, 2, 3 and so on, not dates. A 0.5 major step
                        // places ticks at the half positions as well, and the text for each tick
                        // comes from the label formatter and the IndexToDateLabel entries.
                        dateAxis = new LinearAxis
                        {
                            Position = AxisPosition.Bottom,
                            AxislineColor = OxyColor.Parse("#23253A"),
                            ExtraGridlineColor = OxyColor.Parse("#23253A"),
                            MajorGridlineColor = OxyColor.Parse("#23253A"),
                            MinorGridlineColor = OxyColor.Parse("#23253A"),
                            TextColor = OxyColor.Parse("#23253A"),
                            TicklineColor = OxyColor.Parse("#23253A"),
                            TitleColor = OxyColor.Parse("#23253A"),
                            FontSize = 10,
                            MinimumMajorStep = 0.3,
                            MinorStep = 0.5,
                            MajorStep = 0.5
                        };
                        dateAxis.LabelFormatter = _formatter;
                        dateAxis.MinimumPadding = 0.05;
                        dateAxis.MaximumPadding = 0.1;
                        dateAxis.IsPanEnabled = false;
                        dateAxis.IsZoomEnabled = false;
                        dateAxis.Minimum = 0.5;
                        dateAxis.Maximum = 3.5;

                        // The pan and zoom choice depends on the range text currently shown in
                        // DatePicker. A SelectedIndex of -1 throws here. The inner catch swallows
                        // that, so neither axis is added to myPlot.
                        var str = DatePicker.Items[DatePicker.SelectedIndex];
                        // The strength chart can be panned and zoomed for the month-and-longer
                        // ranges, and for all time. Every other picker entry leaves it fixed.
                        if (str.Equals(AppResources.LastMonth) ||
                            str.Equals(AppResources.Last3Months) ||
                            str.Equals(AppResources.Last6Months) ||
                            str.Equals(AppResources.LastYear) ||
                            str.Equals(AppResources.AllTime))
                        {
                            dateAxis.IsPanEnabled = true;
                            dateAxis.IsZoomEnabled = true;
                        }
                        else
                        {
                            dateAxis.IsPanEnabled = false;
                            dateAxis.IsZoomEnabled = false;
                        }
                        // A zero-day period shows at most three points, so the window is 0.5 to
                        // 3.5. Otherwise the window covers every average with half a unit on each
                        // side. For example, 5 averages give 0.5 to 5.5.
                        if ((int)period.TotalDays == 0)
                        {
                            dateAxis.Minimum = 0.5;
                            dateAxis.Maximum = 3.5;
                        }
                        else
                        {
                            dateAxis.Minimum = 0.5;
                            dateAxis.Maximum = data.Averages.Count() + 0.5;
                        }
                        // The blank end labels sit at half-unit keys, so they never collide with
                        // the integer keys added for each point. Dictionary.Add would throw on a
                        // duplicate key.
                        IndexToDateLabel.Clear();
                        IndexToDateLabel.Add(dateAxis.Minimum, "");
                        IndexToDateLabel.Add(dateAxis.Maximum, "");
                        valueAxis.IsPanEnabled = false;
                        valueAxis.IsZoomEnabled = false;
                        myPlot.Axes.Add(valueAxis);
                        myPlot.Axes.Add(dateAxis);
                    }
                    catch (Exception e)
                    {

                    }

                    // The strength series. In OxyPlot, "{1:0}" labels each marker with its y value
                    // rounded to no decimals.
                    var recordLine = new LineSeries
                    {
                        Color = OxyColor.Parse("#38418C"),
                        MarkerType = MarkerType.Circle,
                        MarkerSize = 6,
                        MarkerStroke = OxyColor.Parse("#38418C"),
                        MarkerFill = OxyColor.Parse("#38418C"),
                        MarkerStrokeThickness = 1,
                        FontSize = 15,
                        TextColor = OxyColor.Parse("#38418C"),
                        LabelFormatString = "{1:0}"
                    };
                    //record value qty
                    var myPlotVolume = new PlotModel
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
                        IsLegendVisible = true
                    };
                    // The work-sets chart builds its axes the same way. Its y range is worked out
                    // from the averages and Sets in the same way as the strength chart's range.
                    LinearAxis dateAxisVolume = null;
                    try
                    {

                        var maxBefore = (double)data.Averages.Min(a => inKg ? a.Average.Kg : a.Average.Lb) - 100;
                        var maxAfter = (double)data.Averages.Max(a => inKg ? a.Average.Kg : a.Average.Lb) + 100;
                        if (data.Sets != null && data.Sets.Count > 0)
                        {
                            maxBefore = Math.Min((double)data.Averages.Min(a => inKg ? a.Average.Kg : a.Average.Lb) - 100, data.Sets.Min() - 100);
                            maxAfter = Math.Max((double)data.Averages.Max(a => inKg ? a.Average.Kg : a.Average.Lb) + 100, data.Sets.Max() + 100);
                        }
                        var valueAxisVolume = new LinearAxis
                        {
                            Position = AxisPosition.Left,
                            Minimum = maxBefore,
                            Maximum = maxAfter,
                            AxislineColor = OxyColors.Blue,
                            ExtraGridlineColor = OxyColors.Blue,
                            MajorGridlineColor = OxyColors.Blue,
                            MinorGridlineColor = OxyColors.Blue,
                            TextColor = OxyColors.Blue,
                            TicklineColor = OxyColors.Blue,
                            TitleColor = OxyColors.Blue,
                            TickStyle = TickStyle.None
                        };
                        valueAxisVolume.IsAxisVisible = false;
                        dateAxisVolume = new LinearAxis
                        {
                            Position = AxisPosition.Bottom,
                            AxislineColor = OxyColor.Parse("#23253A"),
                            ExtraGridlineColor = OxyColor.Parse("#23253A"),
                            MajorGridlineColor = OxyColor.Parse("#23253A"),
                            MinorGridlineColor = OxyColor.Parse("#23253A"),
                            TextColor = OxyColor.Parse("#23253A"),
                            TicklineColor = OxyColor.Parse("#23253A"),
                            TitleColor = OxyColor.Parse("#23253A"),
                            FontSize = 10,
                            MinimumMajorStep = 0.3,
                            MinorStep = 0.5,
                            MajorStep = 0.5
                        };
                        dateAxisVolume.LabelFormatter = _formatter;
                        // A larger minimum padding than the strength chart's 0.05 adds more space
                        // before the first point.
                        dateAxisVolume.MinimumPadding = 1;
                        dateAxisVolume.IsPanEnabled = false;
                        dateAxisVolume.IsZoomEnabled = false;
                        dateAxisVolume.Minimum = 0.5;
                        dateAxisVolume.Maximum = 3.5;

                        // The work-sets chart can be panned and zoomed only for the three longest
                        // ranges, which is a narrower set than the strength chart allows.
                        var str = DatePicker.Items[DatePicker.SelectedIndex];
                        if (str.Equals(AppResources.Last6Months) ||
                            str.Equals(AppResources.LastYear) ||
                            str.Equals(AppResources.AllTime))
                        {
                            dateAxisVolume.IsPanEnabled = true;
                            dateAxisVolume.IsZoomEnabled = true;
                        }
                        else
                        {
                            dateAxisVolume.IsPanEnabled = false;
                            dateAxisVolume.IsZoomEnabled = false;
                        }
                        // The x window follows the same rule as the strength chart, so points at
                        // the same index line up across the two charts.
                        if ((int)period.TotalDays == 0)
                        {
                            dateAxisVolume.Minimum = 0.5;
                            dateAxisVolume.Maximum = 3.5;
                        }
                        else
                        {
                            dateAxisVolume.Minimum = 0.5;
                            dateAxisVolume.Maximum = data.Averages.Count() + 0.5;
                        }
                        // The work-sets chart has its own label map, reset with blank ends like
                        // the strength chart's map.
                        IndexToDateLabel2.Clear();
                        IndexToDateLabel2.Add(dateAxisVolume.Minimum, "");
                        IndexToDateLabel2.Add(dateAxisVolume.Maximum, "");

                        valueAxisVolume.IsPanEnabled = false;
                        valueAxisVolume.IsZoomEnabled = false;
                        myPlotVolume.Axes.Add(valueAxisVolume);
                        myPlotVolume.Axes.Add(dateAxisVolume);
                    }
                    catch (Exception e)
                    {

                    }
                    // The work-sets series, labeled with whole-number values in the same way as
                    // the strength line.
                    var volumeLine = new LineSeries
                    {
                        Color = OxyColor.Parse("#5DD397"),
                        MarkerType = MarkerType.Circle,
                        MarkerSize = 6,
                        MarkerStroke = OxyColor.Parse("#5DD397"),
                        MarkerFill = OxyColor.Parse("#5DD397"),
                        MarkerStrokeThickness = 1,
                        FontSize = 15,
                        TextColor = OxyColor.Parse("#5DD397"),
                        LabelFormatString = "{1:0}"
                    };

                    // X positions start at 1 so the first point sits half a unit inside the 0.5
                    // axis minimum.
                    var i = 1;
                    if ((int)period.TotalDays == 0)
                    {
                        // For the zero-day case, only the three earliest averages by date are
                        // plotted. Each date is shown as local-time MM/dd and written to both
                        // label maps under the same index.
                        foreach (var c in data.Averages.OrderBy(a => a.Date).Take(3))
                        {
                            recordLine.Points.Add(new DataPoint(i, Convert.ToDouble((inKg ? c.Average.Kg : c.Average.Lb))));
                            IndexToDateLabel.Add(i, c.Date.ToLocalTime().ToString("MM/dd", CultureInfo.InvariantCulture));
                            IndexToDateLabel2.Add(i, c.Date.ToLocalTime().ToString("MM/dd", CultureInfo.InvariantCulture));
                            i++;
                        }
                        i = 1;
                        // Work-set points here come from the first three entries of Sets in list
                        // order, with no date sort. They are numbered 1 to 3 to match the strength
                        // points.
                        if (data.Sets != null)
                        foreach (var c in data.Sets.Take(3))
                        {
                            volumeLine.Points.Add(new DataPoint(i, Convert.ToDouble(c)));
                            i++;
                        }
                    }
                    else
                    {
                        // For a real period, every average is plotted in ascending date order.
                        // Positions run from 1 to the count and match the axis window set earlier.
                        foreach (var c in data.Averages.OrderBy(a => a.Date))
                        {
                            recordLine.Points.Add(new DataPoint(i, Convert.ToDouble((inKg ? c.Average.Kg : c.Average.Lb))));
                            IndexToDateLabel.Add(i, c.Date.ToLocalTime().ToString("MM/dd", CultureInfo.InvariantCulture));
                            IndexToDateLabel2.Add(i, c.Date.ToLocalTime().ToString("MM/dd", CultureInfo.InvariantCulture));
                            i++;
                        }
                        i = 1;
                        try
                        {
                            // Worksets are read from the same date-sorted averages, so each
                            // work-sets point shares its x position and date label with the
                            // strength point above it.
                            foreach (var c in data.Averages.OrderBy(a => a.Date))
                            {
                                volumeLine.Points.Add(new DataPoint(i, c.Worksets));
                                i++;
                            }
                        }
                        catch (Exception e)
                        {

                        }
                    }

                    // More than seven strength points switches to a stacked layout. The height
                    // becomes 300, with two 150-high rows, plotScroll1 above plotScroll2 and each
                    // view at full grid width. Smaller axis and label fonts keep the dense labels
                    // readable.
                    if (recordLine.Points.Count > 7)
                    {
                        var rowDefs = new RowDefinitionCollection();
                        GridChart.ColumnDefinitions = new ColumnDefinitionCollection();
                        GridChart.HeightRequest = 300;
                        RowDefinition rowDef1 = new RowDefinition();
                        RowDefinition rowDef2 = new RowDefinition();
                        rowDef1.Height = new GridLength(150, GridUnitType.Absolute);
                        rowDef2.Height = new GridLength(150, GridUnitType.Absolute);
                        rowDefs.Add(rowDef1);
                        rowDefs.Add(rowDef2);
                        GridChart.Children.Add(plotScroll1, 0, 0);
                        GridChart.Children.Add(plotScroll2, 0, 1);
                        plotView.HorizontalOptions = LayoutOptions.Start;
                        plotViewVolume.HorizontalOptions = LayoutOptions.Start;
                        plotView.WidthRequest = GridChart.Width;
                        plotViewVolume.WidthRequest = GridChart.Width;
                        // This relies on both date axes having been created in their try blocks
                        // above.
                        dateAxis.FontSize = 8;
                        dateAxisVolume.FontSize = 8;
                        recordLine.FontSize = 9;
                        volumeLine.FontSize = 9;
                        myPlot.TitleHorizontalAlignment = TitleHorizontalAlignment.CenteredWithinView;
                        myPlotVolume.TitleHorizontalAlignment = TitleHorizontalAlignment.CenteredWithinView;
                    }
                    else
                    {
                        // Seven or fewer points use the same side-by-side, half-width layout as
                        // the placeholder charts.
                        GridChart.RowDefinitions = new RowDefinitionCollection();
                        var columns = new ColumnDefinitionCollection();
                        GridChart.HeightRequest = 175;
                        ColumnDefinition colDef1 = new ColumnDefinition();
                        ColumnDefinition colDef2 = new ColumnDefinition();
                        colDef1.Width = new GridLength(GridChart.Width / 2, GridUnitType.Star);
                        colDef2.Width = new GridLength(GridChart.Width / 2, GridUnitType.Star);
                        columns.Add(colDef1);
                        columns.Add(colDef2);
                        GridChart.Children.Add(plotScroll1, 0, 0);
                        GridChart.Children.Add(plotScroll2, 1, 0);
                        plotView.WidthRequest = GridChart.Width / 2;
                        plotViewVolume.WidthRequest = GridChart.Width / 2;
                        plotView.HorizontalOptions = LayoutOptions.FillAndExpand;
                        plotViewVolume.HorizontalOptions = LayoutOptions.FillAndExpand;
                    }
                    // The series are added after the layout and axis changes, and then each model
                    // is assigned to its view. Assigning the model is what puts the new chart on
                    // screen.
                    myPlot.Series.Add(recordLine);
                    plotView.Model = myPlot;

                    myPlotVolume.Series.Add(volumeLine);
                    plotViewVolume.Model = myPlotVolume;
                }
            }
            catch (Exception e)
            {
                // The report tags the error with a fixed key and the stack trace. An empty string
                // is used when no stack trace is available.
                Dictionary<string, string> rpt = new Dictionary<string, string>
                        {
                            { "HistoryPage_ChartPage_ExerciseLevel", e.StackTrace ?? ""}
                        };

                Crashes.TrackError(e, rpt);
            }
        }
    }
}

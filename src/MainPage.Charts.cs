/*
 * Fills the page's statistics area from the cached workoutLogAverage data: a workouts-done
 * counter, a lifted-weight counter, a strength chart, a work-sets chart, and labels for progress
 * and the last workout. SetChartData does all of this in one pass. It stops early when the email
 * or mass-unit setting is missing, and it draws two placeholder charts when there are no averages.
 * Otherwise it builds both OxyPlot models from scratch and assigns them to plotView and plotView2.
 * The massunit setting picks kg or lbs for every weight shown. Sets and SetsDate are shared lists
 * that are reversed in place while the charts are built and flipped back afterwards, so their
 * order matters between those calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using SolmeVel.Constants;
using FFImageLoading.Transformations;
using SolmeVel.Layout;
using SolmeVel.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Settings;
using OxyPlot;
using Plugin.Connectivity;
using Xamarin.Essentials;
using System.Net.Http;
using FFImageLoading;
using Acr.UserDialogs;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using SolmeVelWebApiSharedModel;
using Microsoft.AppCenter.Crashes;

namespace SolmeVel
{
    public partial class MainPage : SolmeVelPage
    {
        /// <summary>
        /// Declared async void so it can await the error alert. Callers get control back at the
        /// first await and cannot observe when it finishes. Each run replaces the plot models
        /// rather than updating the previous ones.
        /// </summary>
        private async void SetChartData()
        {

            // Check10Days runs before the setting checks, so it is called even when one of the
            // early returns below is taken.
            Check10Days();
            // With no stored email the method returns before touching any label or plot, so they
            // keep whatever they showed before; the same holds for the missing mass unit below.
            if (LocalDBManager.Instance.GetDBSetting("email") == null)
            {
                return;
            }

            //when no mass selected, don't show anything
            if (LocalDBManager.Instance.GetDBSetting("massunit") == null)
            {
                return;
            }



            // The counters have their own try block. If workoutLogAverage is null, the property
            // access throws, the empty catch leaves the counters unchanged, and the chart code
            // below still runs.
            try
            {
                if (workoutLogAverage.HistoryExerciseModel != null)
                {
                    // Only the exact value "kg" selects kilograms; any other stored value falls
                    // back to pounds.
                    bool isInKg=(LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg");
                    string totalUnit = isInKg ? AppResources.Kg.ToLower() : AppResources.Lbs.ToLower();
                    lblWorkoutsDone.IsVisible = true;
                    lblLiftedCount.IsVisible = true;

                    // The total arrives in both units, so choosing a field is all the conversion
                    // needed here.
                    decimal totalWeight=isInKg? workoutLogAverage.HistoryExerciseModel.TotalWeight.Kg:workoutLogAverage.HistoryExerciseModel.TotalWeight.Lb;

                    // The singular resource is used for counts of 0 and 1, and the plural from 2
                    // up.
                    lblWorkoutsDone.Text = workoutLogAverage.HistoryExerciseModel.TotalWorkoutCompleted <= 1 ? $"{workoutLogAverage.HistoryExerciseModel.TotalWorkoutCompleted} {AppResources.WorkoutDone}" : $"{workoutLogAverage.HistoryExerciseModel.TotalWorkoutCompleted} {AppResources.WorkoutsDone}";
                    // N0 groups thousands and drops decimals using the current culture. For
                    // example, 12345.6 becomes 12,346 under an English culture.
                    lblLiftedCount.Text = $"{totalWeight.ToString("N0")} {totalUnit} {AppResources.Lifted}";
                }
            }
            catch (Exception)
            {

            }


            //set progress
            try
            {
                // Cleared first so an old strength-progress text is not left behind when the
                // placeholder path or a failure skips the assignment further down.
                LblProgress.Text = "";
                // The placeholder is drawn for a null log or an empty Averages list. A null
                // Averages list makes Any throw, which ends in the outer catch.
                if (workoutLogAverage == null || !workoutLogAverage.Averages.Any()) //if there is no data, then show an empty class instead
                {

                    #region ChartStrength
                    plotView.IsVisible = true;

                    // Placeholder for the strength chart. It has no series, only a title, and
                    // transparent backgrounds so the page colour shows through.
                    var emptyPlot = new PlotModel
                    {
                        Title = AppResources.TryaWorkoutToSee,
                        TitleFontSize = 13,
                        TitleFontWeight = FontWeights.Bold,

                        TitleColor = OxyColors.White,
                        Background = OxyColors.Transparent,

                        PlotAreaBackground = OxyColors.Transparent,
                        PlotAreaBorderColor = OxyColors.White,


                        LegendTextColor = OxyColors.White,
                        LegendPosition = LegendPosition.RightMiddle,

                        LegendOrientation = LegendOrientation.Vertical,
                        LegendPadding = 20,
                    };


                    // The fixed 10 to 20 range only gives the empty plot a vertical extent; the
                    // axis is hidden, so no numbers appear.
                    var leg = new LinearAxis
                    {
                        Position = AxisPosition.Left,
                        Minimum = 10,
                        Maximum = 20,
                        AxislineColor = OxyColors.White,
                        ExtraGridlineColor = OxyColors.White,
                        MajorGridlineColor = OxyColors.White,
                        MinorGridlineColor = OxyColors.White,
                        TextColor = OxyColors.White,
                        TicklineColor = OxyColors.White,
                        TitleColor = OxyColors.White,
                        TickStyle = TickStyle.None,


                    };
                    leg.IsAxisVisible = false;

                    // The bottom axis is styled like the real charts' axes, so the empty frame
                    // looks the same apart from the missing series.
                    var bottomAxis = new LinearAxis
                    {
                        Position = AxisPosition.Bottom,
                        AxislineColor = OxyColors.White,
                        ExtraGridlineColor = OxyColors.White,
                        MajorGridlineColor = OxyColors.White,
                        MinorGridlineColor = OxyColors.White,
                        TextColor = OxyColors.White,
                        TicklineColor = OxyColors.White,
                        TitleColor = OxyColors.White,
                        LabelFormatter = _formatter,
                        MinimumPadding = 1,

                    };

                    bottomAxis.IsPanEnabled = false;
                    bottomAxis.IsZoomEnabled = false;
                    // The x range 0.5 to 3.5 leaves half a unit on each side of the slots 1, 2 and
                    // 3 used by the real charts, so the placeholder has the same width.
                    bottomAxis.Minimum = 0.5;
                    bottomAxis.Maximum = 3.5;
                    // IndexToDateLabel holds a text for each x position. Here only the two ends
                    // get entries, and both are empty.
                    IndexToDateLabel.Clear();
                    IndexToDateLabel.Add(bottomAxis.Minimum, "");
                    IndexToDateLabel.Add(bottomAxis.Maximum, "");

                    leg.IsPanEnabled = false;
                    leg.IsZoomEnabled = false;
                    emptyPlot.Axes.Add(leg);
                    emptyPlot.Axes.Add(bottomAxis);


                    // Assigning a new model replaces whatever plotView showed before.
                    plotView.Model = emptyPlot;
                    #endregion

                    #region ChartSets
                    // Placeholder for the sets chart, built with the same axes and window as the
                    // first one, under a different title resource.
                    plotView2.IsVisible = true;

                    var emptyPlot2 = new PlotModel
                    {
                        Title = AppResources.YourProgressInThisChart,
                        TitleFontSize = 13,
                        TitleFontWeight = FontWeights.Bold,

                        TitleColor = OxyColors.White,
                        Background = OxyColors.Transparent,

                        PlotAreaBackground = OxyColors.Transparent,
                        PlotAreaBorderColor = OxyColors.White,


                        LegendTextColor = OxyColors.White,
                        LegendPosition = LegendPosition.RightMiddle,

                        LegendOrientation = LegendOrientation.Vertical,
                        LegendPadding = 20,
                    };


                    var leg2 = new LinearAxis
                    {
                        Position = AxisPosition.Left,
                        Minimum = 10,
                        Maximum = 20,
                        AxislineColor = OxyColors.White,
                        ExtraGridlineColor = OxyColors.White,
                        MajorGridlineColor = OxyColors.White,
                        MinorGridlineColor = OxyColors.White,
                        TextColor = OxyColors.White,
                        TicklineColor = OxyColors.White,
                        TitleColor = OxyColors.White,
                        TickStyle = TickStyle.None,


                    };
                    leg2.IsAxisVisible = false;

                    var bottomAxis2 = new LinearAxis
                    {
                        Position = AxisPosition.Bottom,
                        AxislineColor = OxyColors.White,
                        ExtraGridlineColor = OxyColors.White,
                        MajorGridlineColor = OxyColors.White,
                        MinorGridlineColor = OxyColors.White,
                        TextColor = OxyColors.White,
                        TicklineColor = OxyColors.White,
                        TitleColor = OxyColors.White,
                        LabelFormatter = _formatter,
                        MinimumPadding = 1,
                    };

                    bottomAxis2.IsPanEnabled = false;
                    bottomAxis2.IsZoomEnabled = false;
                    bottomAxis2.Minimum = 0.5;
                    bottomAxis2.Maximum = 3.5;
                    IndexToDateLabel.Clear();
                    IndexToDateLabel.Add(bottomAxis2.Minimum, "");
                    IndexToDateLabel.Add(bottomAxis2.Maximum, "");

                    leg2.IsPanEnabled = false;
                    leg2.IsZoomEnabled = false;
                    emptyPlot2.Axes.Add(leg2);
                    emptyPlot2.Axes.Add(bottomAxis2);


                    plotView2.Model = emptyPlot2;
                    #endregion

                    //hide the labels
                    LblSetsProgress.Text = "";
                    // The set-progress, strength-progress and last-workout texts are all blanked,
                    // and the method returns before any real series is built.
                    LblProgress.Text = "";
                    lblLastWorkout.Text = "";
                    return;
                }


                #region ChartStrength
                // Real data path: Averages holds at least one entry from here on.
                plotView.IsVisible = true;



                // The legend sits outside the plot area, below it, in one horizontal row.
                var plot = new PlotModel
                {
                    Title = AppResources.MaxStrengthCapital,
                    TitleFontSize = 13,
                    TitleFontWeight = FontWeights.Bold,

                    TitleColor = OxyColors.White,
                    Background = OxyColors.Transparent,

                    PlotAreaBackground = OxyColors.Transparent,
                    PlotAreaBorderColor = OxyColors.White,


                    LegendPlacement = LegendPlacement.Outside,

                    LegendTextColor = OxyColors.White,
                    LegendPosition = LegendPosition.BottomCenter,

                    LegendOrientation = LegendOrientation.Horizontal,
                    LegendLineSpacing = 5,
                    IsLegendVisible = true
                };

                // Read again because the earlier isInKg is scoped to the counters block.
                bool isInKg = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg";

                // Axis setup is wrapped on its own. If it throws, the model gets none of these
                // axes, and the series are still added and assigned below.
                try
                {
                    // The vertical range spans the lowest and highest average with a 100-unit
                    // margin on each side, in the selected unit. For averages of 80 and 95 kg this
                    // gives -20 to 195.
                    double minValue = (double)workoutLogAverage.Averages
                                                     .Min(a => isInKg ? a.Average.Kg : a.Average.Lb)-100;
                    double maxValue = (double)workoutLogAverage.Averages
                             .Max(a => isInKg ? a.Average.Kg : a.Average.Lb)+100;

                    // Set counts are widened by the same 100 and merged into the range. With sets
                    // 12 and 15 the range above becomes min(-20, -88) to max(195, 115), that is
                    // -88 to 195.
                    if (workoutLogAverage.Sets!=null && workoutLogAverage.Sets.Count>0)//incase reps/sets value much larger, we add to minimum and maximum
                    {
                        minValue =Math.Min(minValue, (double)(workoutLogAverage.Sets.Min() - 100));
                        maxValue = Math.Max(maxValue, (double)(workoutLogAverage.Sets.Max() + 100));
                    }
                    var leg = new LinearAxis
                    {
                        Position = AxisPosition.Left,
                        Minimum = minValue,
                        Maximum = maxValue,
                        AxislineColor = OxyColors.White,
                        ExtraGridlineColor = OxyColors.White,
                        MajorGridlineColor = OxyColors.White,
                        MinorGridlineColor = OxyColors.White,
                        TextColor = OxyColors.White,
                        TicklineColor = OxyColors.White,
                        TitleColor = OxyColors.White,
                        TickStyle = TickStyle.None,

                    };
                    // The axis is not drawn. The points carry their own value labels through
                    // LabelFormatString instead.
                    leg.IsAxisVisible = false;

                    var bottomAxis = new LinearAxis
                    {
                        Position = AxisPosition.Bottom,
                        AxislineColor = OxyColors.White,
                        ExtraGridlineColor = OxyColors.White,
                        MajorGridlineColor = OxyColors.White,
                        MinorGridlineColor = OxyColors.White,
                        TextColor = OxyColors.White,
                        TicklineColor = OxyColors.White,
                        TitleColor = OxyColors.White,
                        LabelFormatter = _formatter,
                        MinimumPadding = 0.05,
                        MaximumPadding = 0.1,
                        FontSize=12,
                        MinimumMajorStep=0.3,
                        MinorStep=0.1,
                        MajorStep=0.5,

                    };

                    bottomAxis.IsPanEnabled = false;
                    bottomAxis.IsZoomEnabled = false;
                    // Same 0.5 to 3.5 window as the placeholder. Pan and zoom are off so all three
                    // slots stay in view.
                    bottomAxis.Minimum = 0.5;
                    bottomAxis.Maximum = 3.5;
                    // Reset to empty end labels; the set-date loop further down replaces these
                    // entries when Sets is not null.
                    IndexToDateLabel.Clear();
                    IndexToDateLabel.Add(bottomAxis.Minimum, "");
                    IndexToDateLabel.Add(bottomAxis.Maximum, "");
                    leg.IsPanEnabled = false;
                    leg.IsZoomEnabled = false;
                    plot.Axes.Add(leg);
                    plot.Axes.Add(bottomAxis);

                }
                catch (Exception e)
                {

                }




                // Series for the averages, drawn as white circles. {1:0} labels each point with
                // its y value rounded to a whole number.
                var lineSerie = new LineSeries
                {
                    Color = OxyColors.White,
                    TextColor = OxyColors.White,
                    LabelFormatString = "{1:0}",

                    FontSize = 15,
                    MarkerType = MarkerType.Circle,
                    MarkerSize = 6,
                    MarkerStroke = OxyColors.White,
                    MarkerFill = OxyColors.White,
                    MarkerStrokeThickness = 1,
                }; 
                var index = 1;
                // At most three averages are plotted, in slots 1 to 3. With three or more, the
                // first three in ascending date order go to x = 1, 2 and 3.
                if (workoutLogAverage.Averages.Count > 2)
                {
                    foreach (var average in workoutLogAverage.Averages.OrderBy(a => a.Date).Take(3))
                    {
                        lineSerie.Points.Add(new DataPoint(index, Convert.ToDouble(isInKg ? average.Average.Kg : average.Average.Lb)));
                        index = index + 1;
                    }
                }
                else if (workoutLogAverage.Averages.Count == 2)
                {
                    // With two averages, slot 1 gets a zero point and the two averages fill slots
                    // 2 and 3, so the later one sits at the right edge.
                    index = 2;
                    lineSerie.Points.Add(new DataPoint(1, 0));
                    foreach (var average in workoutLogAverage.Averages.OrderBy(a => a.Date).Take(2))
                    {
                        lineSerie.Points.Add(new DataPoint(index, Convert.ToDouble(isInKg ? average.Average.Kg : average.Average.Lb)));
                        index = index + 1;
                    }
                }
                else
                {
                    // Only one average can reach this branch, since an empty list returned
                    // earlier. It goes to x = 3, index drops to 2, and the loop below adds zeros
                    // at x = 2 and x = 1, so points are added right to left.
                    index = 3;
                    foreach (var average in workoutLogAverage.Averages.OrderBy(a => a.Date).Take(3))
                    {
                        lineSerie.Points.Add(new DataPoint(index, Convert.ToDouble(isInKg ? average.Average.Kg : average.Average.Lb)));
                        index = index -1;
                    }

                    if (index > 0)
                    {
                        for (var x = index; x > 0; x--)
                        {
                            lineSerie.Points.Add(new DataPoint(x, 0));
                        }
                    }
                }


                // Numbering restarts so the set-count series also begins at x = 1.
                index = 1;

                // Dashed grey diamonds keep the set counts visually apart from the white averages
                // line.
                var setLine = new LineSeries
                {
                    Color = OxyColors.LightGray,
                    LabelFormatString = "{1:0}",
                    FontSize = 15,
                    TextColor = OxyColors.LightGray,
                    LineStyle = LineStyle.Dash,
                    MarkerType = MarkerType.Diamond,
                    MarkerSize = 6,
                    MarkerStroke = OxyColors.LightGray,
                    MarkerFill = OxyColors.LightGray,
                    MarkerStrokeThickness = 1,
                };
                
                if (workoutLogAverage.Sets!=null)
                {
                    // Sets and SetsDate are reversed together so each count keeps its date. They
                    // stay reversed through the sets chart and are flipped back after it;
                    // reversing only one would pair counts with the wrong dates.
                    workoutLogAverage.Sets.Reverse();
                    workoutLogAverage.SetsDate.Reverse();
                    // The empty end labels are replaced by one date label per plotted count.
                    // SetsDate needs at least as many entries as Sets, or the index throws into
                    // the outer catch.
                    IndexToDateLabel.Clear();
                    foreach (var set in workoutLogAverage.Sets)
                    {
                        setLine.Points.Add(new DataPoint(index, Convert.ToDouble(set)));
                        // Dates are shown in local time as a short month and day, for example Mar
                        // 05, using the current culture's month names.
                        IndexToDateLabel.Add(index, workoutLogAverage.SetsDate[index-1].ToLocalTime().ToString("MMM dd"));
                        index = index + 1;
                    }
                    // A change needs two counts. With fewer, the label keeps its previous text.
                    if(workoutLogAverage.Sets.Count > 1)
                    {
                        // In the reversed order, current is the last element and previous is the
                        // one before it.
                        var currentSetsCount = workoutLogAverage.Sets[workoutLogAverage.Sets.Count - 1];
                        var previousSetsCount = workoutLogAverage.Sets[workoutLogAverage.Sets.Count - 2];
                        try
                        {
                            // The change is taken as a percentage of the previous count. For
                            // example, 10 then 12 gives +2 and 20%. A previous count of zero
                            // throws DivideByZeroException, and the catch blanks the label.
                            var progress = (decimal)(currentSetsCount - previousSetsCount) * 100 / previousSetsCount;
                            // A plus sign is written only for a positive change: a negative
                            // difference carries its own minus, and zero gets none. With 10 then
                            // 12 the text ends in +2 (20.00%), and the result then passes through
                            // ReplaceWithDot.
                            LblSetsProgress.Text = $"{AppResources.WorkSetsNoColon}: {(((currentSetsCount -previousSetsCount)>0)?"+":"")}{currentSetsCount - previousSetsCount} ({progress.ToString("0.00")}%)".ReplaceWithDot();
                        }
                        catch (Exception)
                        {
                            LblSetsProgress.Text = "";
                        }
                    }

                    
                }

                // The strength chart receives the averages series and is then assigned to
                // plotView.
                plot.Series.Add(lineSerie);

                plotView.Model = plot;
                #endregion

                #region ChartSets
                plotView2.IsVisible = true;

                // Sets chart model, styled like the strength chart but titled from
                // WorkSetsCapital.
                var plot2 = new PlotModel
                {
                    Title = AppResources.WorkSetsCapital,
                    TitleFontSize = 13,
                    TitleFontWeight = FontWeights.Bold,

                    TitleColor = OxyColors.White,
                    Background = OxyColors.Transparent,

                    PlotAreaBackground = OxyColors.Transparent,
                    PlotAreaBorderColor = OxyColors.White,


                    LegendPlacement = LegendPlacement.Outside,


                    LegendTextColor = OxyColors.White,
                    LegendPosition = LegendPosition.BottomCenter,

                    LegendOrientation = LegendOrientation.Horizontal,
                    LegendLineSpacing = 5,
                    IsLegendVisible = true
                };

                // Same range rule as the strength chart: averages and set counts together, each
                // widened by 100.
                try
                {
                    double minValue = (double)workoutLogAverage.Averages
                                                      .Min(a => isInKg ? a.Average.Kg : a.Average.Lb) - 100;
                    double maxValue = (double)workoutLogAverage.Averages
                             .Max(a => isInKg ? a.Average.Kg : a.Average.Lb) + 100;

                    if (workoutLogAverage.Sets != null && workoutLogAverage.Sets.Count > 0)
                    {
                        minValue = Math.Min(minValue, workoutLogAverage.Sets.Min() - 100);
                        maxValue = Math.Max(maxValue, workoutLogAverage.Sets.Max() + 100);
                    }
                    var leg = new LinearAxis
                    {
                        Position = AxisPosition.Left,
                        Minimum = minValue,
                        Maximum = maxValue,
                        AxislineColor = OxyColors.White,
                        ExtraGridlineColor = OxyColors.White,
                        MajorGridlineColor = OxyColors.White,
                        MinorGridlineColor = OxyColors.White,
                        TextColor = OxyColors.White,
                        TicklineColor = OxyColors.White,
                        TitleColor = OxyColors.White,
                        TickStyle = TickStyle.None,

                    };
                    leg.IsAxisVisible = false;

                    var bottomAxis = new LinearAxis
                    {
                        Position = AxisPosition.Bottom,
                        AxislineColor = OxyColors.White,
                        ExtraGridlineColor = OxyColors.White,
                        MajorGridlineColor = OxyColors.White,
                        MinorGridlineColor = OxyColors.White,
                        TextColor = OxyColors.White,
                        TicklineColor = OxyColors.White,
                        TitleColor = OxyColors.White,
                        LabelFormatter = _formatter,
                        MinimumPadding = 1,
                        MinimumMajorStep = 0.3,
                        MinorStep = 0.1,
                        MajorStep = 0.5,
                    };

                    bottomAxis.IsPanEnabled = false;
                    bottomAxis.IsZoomEnabled = false;
                    bottomAxis.Minimum = 0.5;
                    bottomAxis.Maximum = 3.5;
                    // The sets chart keeps its x labels in IndexToDateLabel2, apart from the
                    // strength chart's map.
                    IndexToDateLabel2.Clear();
                    IndexToDateLabel2.Add(bottomAxis.Minimum, "");
                    IndexToDateLabel2.Add(bottomAxis.Maximum, "");

                    leg.IsPanEnabled = false;
                    leg.IsZoomEnabled = false;
                    plot2.Axes.Add(leg);
                    plot2.Axes.Add(bottomAxis);

                }
                catch (Exception)
                {

                }




                var lineSerie2 = new LineSeries
                {
                    Color = OxyColors.White,
                    TextColor = OxyColors.White,
                    LabelFormatString = "{1:0}",

                    FontSize = 15,
                    MarkerType = MarkerType.Circle,
                    MarkerSize = 6,
                    MarkerStroke = OxyColors.White,
                    MarkerFill = OxyColors.White,
                    MarkerStrokeThickness = 1,
                };

                index = 1;
                // Same slot layout as the strength chart's averages series: three points, padded
                // with zeros on the left when fewer averages exist.
                if (workoutLogAverage.Averages.Count > 2)
                {
                    foreach (var average in workoutLogAverage.Averages.OrderBy(a => a.Date).Take(3))
                    {
                        lineSerie2.Points.Add(new DataPoint(index, Convert.ToDouble(isInKg ? average.Average.Kg : average.Average.Lb)));
                        index = index + 1;
                    }
                }
                else if (workoutLogAverage.Averages.Count == 2)
                {
                    index = 2;
                    lineSerie2.Points.Add(new DataPoint(1, 0));
                    foreach (var average in workoutLogAverage.Averages.OrderBy(a => a.Date).Take(2))
                    {
                        lineSerie2.Points.Add(new DataPoint(index, Convert.ToDouble(isInKg ? average.Average.Kg : average.Average.Lb)));
                        index = index + 1;
                    }
                }
                else
                {
                    index = 3;
                    foreach (var average in workoutLogAverage.Averages.OrderBy(a => a.Date).Take(3))
                    {
                        lineSerie2.Points.Add(new DataPoint(index, Convert.ToDouble(isInKg ? average.Average.Kg : average.Average.Lb)));
                        index = index - 1;
                    }

                    if (index > 0)
                    {
                        for (var x = index; x > 0; x--)
                        {
                            lineSerie2.Points.Add(new DataPoint(x, 0));
                        }
                    }
                }


                index = 1;

                var setLine2 = new LineSeries
                {
                    Color = OxyColors.LightGray,
                    LabelFormatString = "{1:0}",
                    FontSize = 15,
                    TextColor = OxyColors.LightGray,
                    LineStyle = LineStyle.Dash,
                    MarkerType = MarkerType.Diamond,
                    MarkerSize = 6,
                    MarkerStroke = OxyColors.LightGray,
                    MarkerFill = OxyColors.LightGray,
                    MarkerStrokeThickness = 1,

                };

                if (workoutLogAverage.Sets != null)
                {
                    // Sets is still in the reversed order left by the strength chart, so points
                    // and dates line up with the first chart.
                    IndexToDateLabel2.Clear();
                    foreach (var set in workoutLogAverage.Sets)
                    {
                        setLine2.Points.Add(new DataPoint(index, Convert.ToDouble(set)));
                        // Invariant culture with MM/dd gives numeric labels such as 03/05,
                        // whatever the device language.
                        IndexToDateLabel2.Add(index, workoutLogAverage.SetsDate[index - 1].ToLocalTime().ToString("MM/dd", CultureInfo.InvariantCulture));
                        index = index + 1;
                    }
                    // Recomputes the same change from the same two values and writes the same
                    // label again.
                    if (workoutLogAverage.Sets.Count > 1)
                    {
                        var currentSetsCount = workoutLogAverage.Sets[workoutLogAverage.Sets.Count - 1];
                        var previousSetsCount = workoutLogAverage.Sets[workoutLogAverage.Sets.Count - 2];
                        try
                        {
                            var progress = (decimal)(currentSetsCount - previousSetsCount) * 100 / previousSetsCount;
                            LblSetsProgress.Text = $"{AppResources.WorkSetsNoColon}: {(((currentSetsCount - previousSetsCount) > 0) ? "+" : "")}{currentSetsCount - previousSetsCount} ({progress.ToString("0.00")}%)".ReplaceWithDot();
                        }
                        catch (Exception)
                        {
                            LblSetsProgress.Text = "";
                        }
                    }


                }

                // The sets chart shows the dashed set-count series before being assigned to
                // plotView2.
                plot2.Series.Add(setLine2);

                plotView2.Model = plot2;
                #endregion

                // Flips Sets and SetsDate back to their order on entry, so later calls see the
                // original order. An exception before this point leaves them reversed.
                if (workoutLogAverage.Sets != null)
                {
                    workoutLogAverage.Sets.Reverse();
                    workoutLogAverage.SetsDate.Reverse();
                }

                // Sorting by date and taking the last element picks the newest average, whatever
                // order Averages is stored in.
                var lastAverage = workoutLogAverage.Averages.OrderBy(a => a.Date).ToList()[workoutLogAverage.Averages.Count - 1];
                if (workoutLogAverage.Averages.Count > 1)
                {
                    // Only reached with two or more averages, so index Count - 2 is valid.
                    var secondLastAverage = workoutLogAverage.Averages.OrderBy(a => a.Date).ToList()[workoutLogAverage.Averages.Count - 2];

                    // The change is divided by the newest value and always computed in kilograms.
                    // For 100 then 110 kg it is 10 * 100 / 110, about 9.09%. A newest value of
                    // zero throws and ends in the outer catch.
                    var progress1RM = (lastAverage.Average.Kg - secondLastAverage.Average.Kg) * 100 / lastAverage.Average.Kg;

                    // The difference is rounded to two decimals in the chosen unit with a kg or
                    // lbs suffix. The plus sign is decided from the kilogram difference.
                    LblProgress.Text = $"{AppResources.MaxStrength}: {((lastAverage.Average.Kg - secondLastAverage.Average.Kg) > decimal.Zero? "+" : "")}{(((isInKg) ? Math.Round(lastAverage.Average.Kg - secondLastAverage.Average.Kg, 2)+" kg" : Math.Round(lastAverage.Average.Lb - secondLastAverage.Average.Lb, 2)+" lbs"))} ({progress1RM.ToString("0.00")}%)".ReplaceWithDot();

                }

                ///last workout 
                if (workoutLogAverage.Averages.Count > 0)
                {
                    decimal average=0;
                    foreach (var avg in workoutLogAverage.Averages)
                    {
                        average = average + (isInKg ? avg.Average.Kg : avg.Average.Lb);
                    }

                    // Averages[0] is used as stored, without sorting. The today check gets the
                    // date unconverted. When TimeAgo reports today, the bracketed date is omitted;
                    // otherwise it is added in MMM d form, such as (Mar 5).
                    string timeString=AppThemeConstants.TimeAgo(workoutLogAverage.Averages[0].Date).Equals(AppResources.TodayLowercase)?"" :"("+workoutLogAverage.Averages[0].Date.ToString("MMM d")+")";

                    // The relative time is computed from the local-time date, followed by the
                    // bracketed date when one was built.
                    lblLastWorkout.Text = $"{AppResources.LastWorkout}: {AppThemeConstants.TimeAgo(workoutLogAverage.Averages[0].Date.ToLocalTime())} {timeString}";
                }



            }
            catch (Exception eee)
            {
                // The error is sent to App Center with its stack trace under the
                // MainPage_ChartPage key, or an empty string when there is none.
                Crashes.TrackError(eee, new Dictionary<string, string>
                {
                    {"MainPage_ChartPage",eee.StackTrace??"" },

                });

                // Any failure in the chart block produces the same connection-error alert,
                // whatever caused it.
                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.Error);
            }
        }
    }
}

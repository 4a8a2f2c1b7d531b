/*
 * Loads one-rep-max and volume charts for a time frame chosen in a segmented control, keeps the
 * chart containers at a set height, and builds summary texts for an exercise chosen from a picker.
 * The constructor creates a PlotLabel bound to the page and copies its texts into the page's
 * labels whenever it raises PropertyChanged. Appearing, once the page has a width, loads the
 * charts through SegmentPicker_ValueChanged. The exercise picker handler picks a fit level and
 * passes it to RefreshWithSelectedEx, which fills the page's text properties and lblLiftedCount.
 */
using SolmeVel.Layout;
using SolmeVelWebApiSharedModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.Me
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeCombinePage : SolmeVelPage
    {
        public MeCombinePage()
        {
            InitializeComponent();

            // The label's BindingContext is this page, and every PropertyChanged from it rewrites
            // all eight label texts at once, whichever property changed.
            var label = new PlotLabel();

            label.BindingContext = this;
            label.PropertyChanged += (_, __) => {
                LblProgress.Text = label.OneRMLiftedText;
                LblSetsProgress.Text = label.SetsProgressText;
                lblWorkoutsDone.Text = label.WorkoutsDoneText;
                lblLiftedCount.Text = label.ProgramLiftedText;
                lblLevel.Text = label.LevelCountText;
                lblProgram.Text = label.ProgramCountText;
                lblWorkout.Text = label.WorkoutCountText;
                LblTimeFrame.Text = label.PickedTimeFrameText;
            };
        }

        protected override void CustomOnAppearing()
        {
            base.CustomOnAppearing();

            // A width of zero or less means the page has not been laid out yet, so the chart load
            // waits for a later appearing.
            if (this.Width <= 0)
                return;

            // The event args are null here; the handler reads only SegmentPicker.SelectedSegment,
            // so neither argument is used.
            SegmentPicker_ValueChanged(this, null);
        }

        bool _screenOnSmallerDevice;
        /// <summary>
        /// True on narrow screens (width 320 or less) or short ones (height 601 or less).
        /// </summary>
        bool ScreenOnSmallerDevice { get { return this.Width <= 320 || this.Height <= 601; } }

        int _heightFull = 350;
        int _heightSmall = 850;
        /// <summary>
        /// Forwards only when the sender is a FormsSegmentedControl; the args reach the next method
        /// as LongTappedEventArgs, or null when they are of another type.
        /// </summary>
        private void formsSegmentedControl(object sender, System.EventArgs e)
        {
            if (sender is FormsSegmentedControl)
            {

                var segmentedControl = sender as FormsSegmentedControl;
                OnSegmentedControlSelectionChanged(
                    segmentedControl.SelectedIndex,
                    segmentedControl.SelectedSegment,
                    e as FormsSegmentedControl.LongTappedEventArgs);
                return;
            }
        }

        /// <summary>
        /// Resets every chart container to a height of 350, then shows PickerStack for the second
        /// segment and hides it for the first; any other index only resets the heights.
        /// </summary>
        void OnSegmentedControlSelectionChanged(int index, string segment, FormsSegmentedControl.LongTappedEventArgs e)
        {


            ChartStack.HeightRequest = 350;
            GridChart.HeightRequest = 350;

            // The scroll views and plot views are checked for null in pairs, so each pair's height
            // is set only when both controls exist.
            if (plotScroll1 != null && plotScroll2 != null)
            {
                plotScroll1.HeightRequest = 350;
                plotScroll2.HeightRequest = 350;
            }



            if (plotView != null && plotViewVolume != null)
            {
                plotView.HeightRequest = 350;
                plotViewVolume.HeightRequest = 350;
            }

            switch (index)
            {
                case 0:
                    {
                        PickerStack.IsVisible = false;
                        break;

                    }
                case 1:
                    {
                        PickerStack.IsVisible = true;
                        break;
                    }

            }
        }

        /// <summary>
        /// Runs on each layout pass and sets the chart heights again after the base layout,
        /// choosing between _heightSmall and _heightFull from the _screenOnSmallerDevice field
        /// rather than from the Width/Height-based property.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);

            ChartStack.HeightRequest = _screenOnSmallerDevice ? _heightSmall : _heightFull;
            GridChart.HeightRequest = _screenOnSmallerDevice ? _heightSmall : _heightFull ;


            if (plotScroll1 != null && plotScroll2 !=null)
            {
                plotScroll1.HeightRequest = _screenOnSmallerDevice ? _heightSmall : _heightFull;
                plotScroll2.HeightRequest = _screenOnSmallerDevice ? _heightSmall : _heightFull;
            }



            if (plotView != null && plotViewVolume != null)
            {
                plotView.HeightRequest = _screenOnSmallerDevice ? _heightSmall : _heightFull;
                plotViewVolume.HeightRequest = _screenOnSmallerDevice ? _heightSmall : _heightFull;
            }

        }

        public async void SegmentPicker_ValueChanged(object sender, EventArgs e)
        {
            // The segment text must match a TimeFrame member name exactly or Enum.Parse throws;
            // the enum value is then passed on as an int.
            var timeFrame = (int)(Enum.Parse(typeof(TimeFrame), SegmentPicker.SelectedSegment));

            PickerStack.IsVisible = false;

            var workoutLogAverage = await Manager.GetOneRepMaxForTimeFrame(timeFrame);

            // Both charts are hidden when the fetched log has no averages, but a model is still
            // built and assigned to each.
            plotView.IsVisible = workoutLogAverage.Averages.Any();
                
            plotView.Model = new PlotModelCreateor().CreateOneRepMaxPlotModel(workoutLogAverage, timeFrame);

            plotViewVolume.IsVisible = workoutLogAverage.Averages.Any();
            plotViewVolume.Model = new PlotModelCreateor().CreateVolumePlotModel(workoutLogAverage, timeFrame);
        }


        /// <summary>
        /// Does the same as SegmentPicker_ValueChanged but reads the time frame from the control
        /// that raised the event, so it fails if the sender is not a FormsSegmentedControl.
        /// </summary>
        public async void SegmentPickerAsync(object sender, EventArgs e)
        {
            var segmentedControl = sender as FormsSegmentedControl;
            var timeFrame = (int)(Enum.Parse(typeof(TimeFrame), segmentedControl.SelectedSegment));

            PickerStack.IsVisible = false;

            var workoutLogAverage = await Manager.GetOneRepMaxForTimeFrame(timeFrame);

            plotView.IsVisible = workoutLogAverage.Averages.Any();
            plotView.Model = new PlotModelCreateor().CreateOneRepMaxPlotModel(workoutLogAverage, timeFrame);

            plotViewVolume.IsVisible = workoutLogAverage.Averages.Any();
            plotViewVolume.Model = new PlotModelCreateor().CreateVolumePlotModel(workoutLogAverage, timeFrame);
        }



        public async void exericsesPickerSelectedIndexChangedAsync(object sender, EventArgs e)
        {
            try
            {
                int minLevel = 0;
                var getLogExerciseFits = await this.Manager.GetExerciseHistory();
                // Keeps only exercises with a positive fit and a positive one-rep max in pounds,
                // then sorts them by fit from highest to lowest, which is the order the picker
                // index is read against.
                var dropDownList = getLogExerciseFits.Where(x => x.Fit > 0 && x.Exercise.OneRepMax.Lb > 0).ToList();

                var totalWorkouts = await Manager.GetWorkoutHistory();

                var fits = totalWorkouts.Where(x => x.Level > minLevel).ToList();

                var sortedDropdown = dropDownList.OrderByDescending(x => x.Fit).ToList();

                // With no picker selection, the last entry of the sorted list, the one with the
                // lowest fit, is refreshed by default.
                if (sortedDropdown.Count > 0 && ExericsesPicker.SelectedIndex < 0)
                {
                    var newindex = sortedDropdown.Count-1;

                    // Highest workout fit above level 0, minus one; with no such workouts
                    // DefaultIfEmpty makes it 0 - 1 = -1.
                    var newfits = fits.Select(x =>x.Fit).DefaultIfEmpty(0).Max()-1;

                    int selectedfit = 0;

                    if (newfits <= 0)
                    {
                        if(sortedDropdown[newindex].Fit >0)
                        {
                            selectedfit = fits.Select(x => x.Fit).FirstOrDefault();
                        }
                        else
                        {
                            selectedfit = 1;
                        }

                    }
                    else
                    {
                        // Example: workout fits 3 then 1 give newfits 3 - 1 = 2, and fits[0].Fit 3
                        // > 2 picks fit 0; if the first workout's fit were 1, 1 > 2 fails and fit
                        // 1 is picked.
                        if (fits[0].Fit > newfits)
                        {
                            selectedfit = 0;
                        }

                        else
                        {
                            selectedfit = 1;
                        }
                    }

                    await RefreshWithSelectedEx(sortedDropdown[newindex].Exercise, selectedfit);
                }

                // The two blocks depend on whether SelectedIndex is negative, so at most one
                // refresh runs per call.
                if (sortedDropdown.Count >= ExericsesPicker.SelectedIndex && ExericsesPicker.SelectedIndex >= 0)
                {

                    int selectedFit = 0;

                    // Entries with fit 0 refresh at level 0, and any other fit refreshes at level
                    // 1.
                    if (sortedDropdown[ExericsesPicker.SelectedIndex].Fit == 0)
                    {
                        selectedFit = 0;

                    }

                    else
                    {
                        selectedFit = 1;
                    }

                    var exercise = sortedDropdown[ExericsesPicker.SelectedIndex].Exercise;

                    await RefreshWithSelectedEx(exercise, selectedFit);
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Workout history is filtered by selectedFit as a level and by the exercise id; the lifted
        /// totals and counts it yields become the page's text properties.
        /// </summary>
        public async Task RefreshWithSelectedEx(ExerciceModel e, int?selectedFit)
        {
            var totalWorkouts = await Manager.GetWorkoutHistory();
            var programWorkouts = totalWorkouts.Select(x => x.TempProgramId).Distinct();
            // Yields one bool per workout at the selected level, true where it belongs to this
            // exercise, in history order; GetTimeFramefromlevel reads this sequence.
            var levelLogs = totalWorkouts.Where(x => x.Level == selectedFit).Select(x=>x.TempExerciceId == e.Id);

            var filteredLogs = totalWorkouts.Where(x => x.Level == selectedFit && x.TempExerciceId == e.Id).Distinct();
        
            var LiftedCountInKg = (await Manager.GetLiftedCountForExericeInKg(e));
            var LiftedCountInLb = (await Manager.GetLiftedCountForExericeInLb(e));
            var unit = Settings.Current.PreferedWeightUnit2.DisplayName;

            var courses = Course.AllCourses();

            var coursesCounts = new List<string>();
            string lastcourse = "";
            foreach(var course in courses)
            {
           // The count is computed for each course, but a count is added only for the first course
           // in each run of courses sharing a Source, so with sources A, A, B the list holds the
           // counts of the first A and of B.
           var currentCoursecount = totalWorkouts.Where(x => x.CourseSource == course.Source && x.CourseExtra == course.Extra && x.Level >=selectedFit).Count();
                if(lastcourse != course.Source)
                {
                    lastcourse = course.Source;
                    coursesCounts.Add(course.Source + " " + currentCoursecount);
                }
                
            }
           

            ProgramCountText = String.Join(" ", coursesCounts);


            var programCoursesCounts = new List<string>();
            foreach (var Pid in programWorkouts)
            {
                // Counts all workouts of a program regardless of level or exercise; the program
                // name comes from one Manager call per distinct program id.
                var currentCoursecount = totalWorkouts.Where(x => x.TempProgramId == Pid).Count();
                var currentProgram = await Manager.GetCurrentProgram(Pid);
                programCoursesCounts.Add(currentProgram.Name + "`s " + currentCoursecount);
            }


            WorkoutCountText = String.Join(" ", programCoursesCounts);

            LevelCountText = "Level " + selectedFit + " : " + filteredLogs.Count() + " Workouts";

            // Overwrites the joined program counts with the same text prefixed by the fit level,
            // for example "Fit 1:" followed by the counts.
            WorkoutCountText = "Fit " + selectedFit + ":" + WorkoutCountText;

            // At fit 0 the full lifted totals are shown; at any other fit both totals are scaled
            // to 85 percent, so 200 kg shows as 170 kg.
            if (selectedFit == 0)
            {
                OneRMLiftedText = "Lifted " + Math.Round(LiftedCountInKg) + "kg " + "/ " + Math.Round(LiftedCountInLb) + "lb";
                this.SetsProgressText = "Increased Sets from " + PlotLabel.GetStrength(5, 1) + " to " + PlotLabel.GetStrength(3, 5, 0) + "!";
               
            }
            else
            {

                OneRMLiftedText = "Lifted " + Math.Round(LiftedCountInKg * 0.85) + "kg " + "/ " + Math.Round(LiftedCountInLb * 0.85) + "lb";
                this.SetsProgressText = "Congrats, you completed";
                
            }

            lblLiftedCount.Text = filteredLogs.Count() +  " Workouts in " + GetTimeFramefromlevel(levelLogs.ToList());
            
            
        }

        /// <summary>
        /// Joins runs of equal values with "/", writing each run's value once per element as "True"
        /// or "False". Trace for [true, true, false]: at i = 1 the values differ, so indexes 0 and
        /// 1 add "TrueTrue" and the next run starts at 2; the final loop stops at Count - 2 = 1, so
        /// it adds nothing and an empty string is appended, giving "TrueTrue/".
        /// </summary>
        public string GetTimeFramefromlevel(List<bool> value)
        {

            var alllevelTime = new List<string>();
            var currentString = "";
            var lastIndexofLevel = 0;
            // Compares each element with its successor, so lists of zero or one element skip this
            // loop.
            for (var i = 0; i < value.Count -1;i++)
            {
               if(value[i] != value[i+1])
                {
                    for (var j = lastIndexofLevel; j <= i; j++)
                    {
                       // Appends value[i], the run's last element, once per index from
                       // lastIndexofLevel to i, so a run of three equal values writes its value
                       // three times.
                       currentString +=    value[i];
                    }

                    alllevelTime.Add(currentString);
                    currentString = "";
                    lastIndexofLevel = i+1;
                }
            }

            // Collects the trailing run, stopping one element before the end of the list.
            for (var i = lastIndexofLevel; i <= value.Count -2; i++)
            {
                currentString += value[i];
            }

            alllevelTime.Add(currentString);

            return String.Join("/", alllevelTime);
        }
    }
}

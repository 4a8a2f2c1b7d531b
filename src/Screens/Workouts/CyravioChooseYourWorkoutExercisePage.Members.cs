using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Views;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms;

namespace SolmeVel.Screens.Workouts
{
    // The fields and members the pieces of the workout page use and none of them defines.
    public partial class CyravioChooseYourWorkoutExercisePage
    {
        // The exercises of the workout, each with its set rows, and the finish tile last.
        ObservableCollection<ExerciseWorkSetsModel> exerciseItems = new ObservableCollection<ExerciseWorkSetsModel>();

        // Exercises to show open when the list is built again.
        readonly List<long> OpenExercises = new List<long>();

        // The buttons of the exercise menu open now (null when none is).
        StackLayout contextMenuStack;

        // The rest timer shown after the last set saved.
        TimerPopup popup;

        // For a time-based exercise, the seconds of the set to do (TimerBased).
        string timeRemain;
        bool TimerBased;

        // The exercise's settings were opened from its menu ("More").
        bool IsSettingsChanged;

        bool isAppear;
        bool _isAskedforLightSession;
        long prevSetNumber;

        // The exercise cell, for the exercise rows and the finish tile alike.
        object LoadRegularTemplate() => CreateExerciseCell();

        object LoadHeaderTemplate() => CreateExerciseCell();

        async void Back_Clicked(object sender, EventArgs e) => await PagesFactory.PopAsync();

        void UpdateOneRM(WorkoutLogSerieModelRef model, MultiUnityWeight weight, int reps) => WorkoutSetRows.Edited(ExerciseListView, model, weight, reps);

        void DeleteSetMessageTapped(WorkoutLogSerieModelRef model) => WorkoutSetRows.Delete(exerciseItems, model);

        void UpdateWeoghtRepsMessageTapped(WorkoutLogSerieModelRef model) => WorkoutSetRows.WeightRepsEdited(model);

        void AddSetMessageTapped(WorkoutLogSerieModelRef model) => WorkoutSetRows.AddAfter(exerciseItems, model);

        decimal TruncateDecimal(decimal value, int decimals) => WorkoutSetRows.Truncate(value, decimals);

        // Brings the exercise's set to do (the active one, else the next) into view; false when it
        // has none.
        bool ShowActiveSet(ExerciseWorkSetsModel m)
        {
            var sets = m.Cast<WorkoutLogSerieModelRef>().ToList();
            var set = sets.FirstOrDefault(s => s.IsActive) ?? sets.FirstOrDefault(s => s.IsNext);
            if (set == null)
                return false;
            ExerciseListView.ScrollTo(set, m, ScrollToPosition.MakeVisible, false);
            return true;
        }
    }
}

// In-app steps and checks of the demo workout tests (DemoTests.cs).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolmeVel.Services;
using Xunit;

namespace SolmeVel.Tests
{
    public static partial class InApp
    {
        public static Task TheWorkoutHelpWasShown(Phone.Phone phone)
        {
            Assert.True(Xamarin.Essentials.Preferences.Get(SolmeVel.Constants.PreferencesKeys.WorkoutHelpToastShown, false));
            return Task.CompletedTask;
        }

        // The sets of a demo exercise: text that is no number is put back, saving a set opens the
        // next, a set added after the last is the one to do, finishing with a set left leaves it
        // undone; the sets of an earlier demo are the previous session's.
        public static Task DemoSetsFollowTheirRules(Phone.Phone phone)
        {
            var fly = new DemoExercise(253, "Dumbbell Fly");
            DemoUser.User.Exercises.Add(fly);
            var first = DemoSetState.CreateGeneric(1);
            var second = DemoSetState.CreateGeneric(2);
            second.SetState = SetState.Locked;
            fly.Sets.Add(first);
            fly.Sets.Add(second);
            Assert.True(first.IsNext && !first.IsLastSet && second.IsLastSet);

            var shownAgain = new List<string>();
            first.PropertyChanged += (sender, e) => shownAgain.Add(e.PropertyName);
            Assert.False(ExerciseService.CheckRepsValidity("-3", first));
            Assert.True(ExerciseService.CheckRepsValidity("", first));
            Assert.False(ExerciseService.CheckWeightValidity("1x", first));
            Assert.True(ExerciseService.CheckWeightValidity("12,5", first));
            Assert.Equal(new[] { "Reps", "WeightDouble" }, shownAgain);

            first.WeightDouble = 20;
            Assert.True(ExerciseService.SaveSetAndUpdateView(first).Success);
            Assert.True(first.IsFinished && !first.IsNext && second.IsNext);
            Assert.Null(WorkoutData.GetLastSetOfPreviousSession(253, "normal"));
            Assert.Same(first, WorkoutData.GetLastGymSet(253, false, "normal"));
            WorkoutData.NewSession();
            Assert.Same(first, WorkoutData.GetLastSetOfPreviousSession(253, "normal"));

            second.WeightDouble = 22.5;
            ExerciseService.SaveSetAndUpdateView(second);
            ExerciseService.AddSetAndUpdateView(second);
            var third = fly.Sets.Last();
            Assert.Equal("SET 3", third.SetNo);
            Assert.True(third.IsNext && third.IsLastSet && !second.IsLastSet);
            Assert.Equal(22.5, third.WeightDouble);

            Assert.Equal("Dumbbell Fly finished", ExerciseCombinationService.UnFinishExerciseAndUpdateView(fly).Message);
            Assert.True(fly.IsFinished && third.IsExerciseFinished);
            Assert.False(third.IsNext || third.IsFinished);
            Assert.Null(WorkoutData.GetNextExerciseCombination());
            return Task.CompletedTask;
        }
    }
}

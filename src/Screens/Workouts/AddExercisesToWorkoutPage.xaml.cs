/*
 * Lets the user pick exercises for the current workout template and writes the choice back to
 * CurrentLog. Each time the page is shown, UpdateExerciseList fetches the user's exercises, moves
 * body part 1 to the end, wraps each one in a selectable model (pre-selected if it is already in
 * the template) and groups them into body-part sections. Tapping an item toggles its IsSelected
 * flag. Search text rebuilds the sections from the same wrappers, so selections survive filtering.
 * Next either merges the selection into the template and saves the per-template map, or replaces
 * the template's list, and then opens ChooseWorkoutExerciseOrder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVelWebApiSharedModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.Workouts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddExercisesToWorkoutPage : SolmeVelPage
    {
        /// <summary>
        /// Holds the last fetched list after it has been reordered so that body part 1 comes last.
        /// </summary>
        List<ExerciceModel> exercises;
        public ObservableRangeCollection<BodyPartSection> ExeList { get; set; } = new ObservableRangeCollection<BodyPartSection>();

        /// <summary>
        /// The master list of selectable wrappers. Sections hold these same objects, so a toggle in
        /// the list view is what Next and search later read.
        /// </summary>
        public ObservableCollection<SelectableExerciceModel> exerciseItems = new ObservableCollection<SelectableExerciceModel>();
        /// <summary>
        /// Serves as the first ItemsSource. UpdateExerciseList then gives the list view grouped
        /// sections and points this field at exerciseItems.
        /// </summary>
        public ObservableCollection<SelectableExerciceModel> exerciseItemsResult = new ObservableCollection<SelectableExerciceModel>();

        public AddExercisesToWorkoutPage()
        {
            InitializeComponent();
            ExerciseListView.ItemsSource = exerciseItemsResult;

            ExerciseListView.ItemTapped += ExerciseListView_ItemTapped;

            RefreshLocalized();
            NextButton.Clicked += NextButton_Clicked;

            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
        }

        void RefreshLocalized()
        {
            Title = SolmeVel.Resx.AppResources.ChooseExercises;
            SearchEntry.Placeholder= Resx.AppResources.SearchExercises;
            BtnCancel.Text = Resx.AppResources.Cancel;
            NextButton.Text = Resx.AppResources.Next;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reports this screen name to the analytics service each time the page appears.
            DependencyService.Get<IFirebase>().SetScreenName("add_exercise_to_workout_page");

            // Stays true while the page is visible. OnDisappearing resets it one second after the
            // page leaves.
            App.IsResizeScreen = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // A failure while hiding the keyboard is swallowed so that the reset of IsResizeScreen
            // below still runs.
            try
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (Exception) { }
            Task.Factory.StartNew(async () => {
                await Task.Delay(1000);
                App.IsResizeScreen = false;
            });
        }

        /// <summary>
        /// Reloads the list on every show, so selections always restart from the template's current
        /// exercises.
        /// </summary>
        public async override void OnBeforeShow()
        {
            base.OnBeforeShow();

            await UpdateExerciseList();

        }

        void Handle_Toggled(object sender, ToggledEventArgs e)
        {
            
        }

        async void NextButton_Clicked(object sender, EventArgs e)
        {
            // Local-add mode merges the selection into the template's existing exercises instead
            // of replacing them.
            if (CurrentLog.Instance.IsAddingExerciseLocally)
            {
                //Remove Exercises
                var exercisesToBeRemoved = CurrentLog.Instance.CurrentWorkoutTemplate.Exercises.ToList();
                // Iterates the original list while removing from a copy, since removing from the
                // list being enumerated would throw. Exercises stay only if a selected item has
                // the same Id.
                foreach (var ex in CurrentLog.Instance.CurrentWorkoutTemplate.Exercises)
                {
                    var isitItemSelected = exerciseItems.Where(i => i.IsSelected && i.Id== ex.Id).FirstOrDefault();
                    if(isitItemSelected == null)
                    {
                        exercisesToBeRemoved.Remove(ex);
                    }
                }
                CurrentLog.Instance.CurrentWorkoutTemplate.Exercises = exercisesToBeRemoved;
                //Add Exercises
                foreach (var ex in exerciseItems.Where(i => i.IsSelected))
                {
                    // Duplicates are checked by Label, not Id. Example: template [A,B] with B and
                    // C selected becomes [B] after removal and then [B,C].
                    var exInCurrent = CurrentLog.Instance.CurrentWorkoutTemplate.Exercises.Where(x => x.Label.Equals(ex.Label)).FirstOrDefault();
                    if(exInCurrent == null)
                    {
                        CurrentLog.Instance.CurrentWorkoutTemplate.Exercises.Add(ex);
                    }
                }
                // Becomes null when nothing is selected.
                CurrentLog.Instance.WorkoutTemplateCurrentExercise = CurrentLog.Instance.CurrentWorkoutTemplate.Exercises.FirstOrDefault();

                // Any failure while updating or saving the map is swallowed, and navigation still
                // happens.
                try
                {
                    // Creates the map lazily. It is keyed by the template Id and stores a
                    // reference to the template's exercise list.
                    if (CurrentLog.Instance.WorkoutsByExercise == null)
                    {
                        CurrentLog.Instance.WorkoutsByExercise = new Dictionary<long, List<ExerciceModel>>();
                    }

                    // Replaces the entry for a template that is already present, otherwise adds
                    // one, so the map keeps one entry per template.
                    if (CurrentLog.Instance.WorkoutsByExercise.ContainsKey(CurrentLog.Instance.CurrentWorkoutTemplate.Id))
                    {
                        CurrentLog.Instance.WorkoutsByExercise[CurrentLog.Instance.CurrentWorkoutTemplate.Id] = CurrentLog.Instance.CurrentWorkoutTemplate.Exercises;
                    }
                    else
                    {
                        CurrentLog.Instance.WorkoutsByExercise.Add(CurrentLog.Instance.CurrentWorkoutTemplate.Id, CurrentLog.Instance.CurrentWorkoutTemplate.Exercises);
                    }

                    ((App)App.Current).WorkoutListContexts.WorkoutsByExercise = CurrentLog.Instance.WorkoutsByExercise;
                    ((App)App.Current).WorkoutListContexts.SaveContexts();
                }
                catch (Exception)
                {

                }
                // The return keeps control from falling into the replace branch.
                await PagesFactory.PushAsync<ChooseWorkoutExerciseOrder>();
                return;
            }
            else
            {
                //Add Exercises
                CurrentLog.Instance.CurrentWorkoutTemplate.Exercises = new List<ExerciceModel>();
                // Rebuilds the template from the selected items in exerciseItems order, which is
                // the reordered fetch order.
                foreach (var ex in exerciseItems.Where(i => i.IsSelected))
                {
                    CurrentLog.Instance.CurrentWorkoutTemplate.Exercises.Add(ex);
                }
                CurrentLog.Instance.WorkoutTemplateCurrentExercise = CurrentLog.Instance.CurrentWorkoutTemplate.Exercises.FirstOrDefault();
                // Marks the workout as not started before exercise ordering.
                CurrentLog.Instance.WorkoutStarted = false;
                await PagesFactory.PushAsync<ChooseWorkoutExerciseOrder>();
            }
           

        }

        async void ExerciseListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // A tapped item of another type throws on this cast, and the tap is ignored.
                var selectedItem = (SelectableExerciceModel)e.Item;

                selectedItem.IsSelected = !selectedItem.IsSelected; // Toggle selection
            }
            catch (Exception) { }

        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();
        }



        /// <summary>
        /// The sender is the section header layout. Its binding context is the BodyPartSection to
        /// expand or collapse.
        /// </summary>
        void Section_Tapped(object sender, EventArgs e)
        {
            var source = (BodyPartSection)((StackLayout)sender).BindingContext;
            source.Expanded = !source.Expanded;
        }

       
        /// <summary>
        /// Fades an image in from transparent to opaque over 1000 ms whenever its Source changes.
        /// </summary>
        void StateImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Source"))
            {
                (sender as Xamarin.Forms.Image).Opacity = 0.00;
                (sender as Xamarin.Forms.Image).FadeTo(1.0, 1000);
            }
        }

        async Task UpdateExerciseList()
        {
            // Both lists are cleared first, so after a failed fetch the page shows nothing to
            // select.
            exerciseItems.Clear();
            exerciseItemsResult.Clear();

            try
            {
                // The request is made for the email stored in the local settings database.
                var exResponse = await SolmeVelRestClient.Instance.GetUserExercise(LocalDBManager.Instance.GetDBSetting("email").Value);

                exercises = exResponse.Exercises;
                
                var cardioExerise = exercises.Where(ex => ex.BodyPartId == 1)
                                                              .ToList(); //cardio

                var restOfExercise = exercises.Where(x => x.BodyPartId != 1)
                                                          .ToList(); //restOfExercise

                // The non-body-part-1 items keep their fetched order, and the body part 1 items
                // are appended after them.
                if (cardioExerise.Count > 0)
                {
                    restOfExercise.AddRange(cardioExerise);
                }
                exercises = restOfExercise;

                foreach (var ex in exercises)
                {
                    var newEx = new SelectableExerciceModel();
                    newEx.Id = ex.Id;
                    newEx.IsSystemExercise = ex.IsSystemExercise;
                    newEx.Label = ex.Label;
                    newEx.BodyPartId = ex.BodyPartId;
                    newEx.VideoUrl = ex.VideoUrl;
                    newEx.IsUnilateral = ex.IsUnilateral;
                    newEx.IsTimeBased = ex.IsTimeBased;
                    newEx.IsBodyweight = ex.IsBodyweight;
                    newEx.IsPlate = ex.IsPlate;
                    // When the template Id is -1, every item starts unselected. Otherwise an item
                    // is pre-selected if its Id is already among the template's exercises.
                    if (CurrentLog.Instance.CurrentWorkoutTemplate.Id != -1 && CurrentLog.Instance.CurrentWorkoutTemplate.Exercises.Select(ex => ex.Id).Contains(ex.Id))
                    {
                        newEx.IsSelected = true;
                    }
                    else
                    {
                        newEx.IsSelected = false;
                    }
                    exerciseItems.Add(newEx);
                }

                var selectableExpercise = exerciseItems.ToList();

                ExeList.Clear();
                // Builds one section per body part. Sections start collapsed (false) and are
                // sorted by Name when bound below.
                foreach (var container in selectableExpercise.GroupBy(x => x.BodyPartId).ToList())
                {
                    BodyPartModel bodyPart = new BodyPartModel
                    {
                        Label = AppThemeConstants.GetBodyPartName(container.Key),
                        Id = (int)container.Key,

                    };
                    foreach (var newEx in container)
                    {   
                        bodyPart.Exercices.Add(newEx);
                    }
                    BodyPartSection bodyPartSection = new BodyPartSection(bodyPart, false);
                    ExeList.Add(bodyPartSection);
                }
                ExerciseListView.ItemsSource = ExeList.OrderBy(x => x.Name);
                // Only the field changes here. The list view keeps the sorted sections it was just
                // given.
                exerciseItemsResult = exerciseItems;
            }
            catch (Exception ex)
            {
                // The exception is discarded. Any failure, whether network or otherwise, shows the
                // internet-connection alert.
                _ = ex;
                await UserDialogs.Instance.AlertAsync(Resx.AppResources.PleaseCheckInternetConnection, Resx.AppResources.Error);
            }
        }

        /// <summary>
        /// Matches labels as a case-insensitive substring, so empty text matches every exercise.
        /// </summary>
        void Handle_SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            var result = exerciseItems.Where(x => x.Label.ToLowerInvariant().Contains(e.NewTextValue.ToLowerInvariant())).ToList();
            ExeList.Clear();
            // With a swap context that has a source body part, the results are split into exactly
            // two expanded sections: that body part's exercises, then all the others.
            if (CurrentLog.Instance.SwapContext != null)
            {
                var swapContext = CurrentLog.Instance.SwapContext;
                if (swapContext.SourceBodyPartId != null)
                {
                    var samedBodyparts = result.Where(x => x.BodyPartId == swapContext.SourceBodyPartId).ToList();
                    var otherBodyparts = result.Where(x => x.BodyPartId != swapContext.SourceBodyPartId).ToList();

                    BodyPartModel bodyPart = new BodyPartModel
                    {
                        Label = AppThemeConstants.GetBodyPartName(swapContext.SourceBodyPartId) + " exercises"
                    };
                    foreach (var newEx in samedBodyparts)
                    {
                        bodyPart.Exercices.Add(newEx);
                    }
                    BodyPartSection bodyPartSection = new BodyPartSection(bodyPart, true);
                    ExeList.Add(bodyPartSection);


                    BodyPartModel bodyPart2 = new BodyPartModel
                    {
                        Label = "Other exercises"
                    };
                    // Exercises from other body parts are ordered by body part Id, so the same
                    // parts sit together under the single heading.
                    foreach (var newEx in otherBodyparts.OrderBy(x => x.BodyPartId))
                    {
                        bodyPart2.Exercices.Add(newEx);
                    }
                    BodyPartSection bodyPartSection2 = new BodyPartSection(bodyPart2, true);
                    ExeList.Add(bodyPartSection2);
                    // Assigning ItemsSource is posted to the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ExerciseListView.ItemsSource = ExeList;
                    });
                }
            }

            // ExeList is empty here only when there is no swap context or no source body part.
            // This grouping then matches the initial load, except that sections are expanded.
            if (ExeList.Count == 0)
            {
                foreach (var container in result.GroupBy(x => x.BodyPartId).ToList())
                {
                    BodyPartModel bodyPart = new BodyPartModel
                    {
                        Label = AppThemeConstants.GetBodyPartName(container.Key),
                        Id = (int)container.Key,

                    };
                    foreach (var newEx in container)
                    {
                        bodyPart.Exercices.Add(newEx);
                    }
                    BodyPartSection bodyPartSection = new BodyPartSection(bodyPart, true);
                    ExeList.Add(bodyPartSection);
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    ExerciseListView.ItemsSource = ExeList.OrderBy(x=>x.Name);
                }); 

            }
            // The cancel button is shown only while there is search text.
            if (e.NewTextValue.Length > 0)
            {
                BtnCancel.IsVisible = true;
            }
            else
            {
                BtnCancel.IsVisible = false;
            }
        }

        void Handle_CancelTapped(object sender, EventArgs e)
        {
            // Clearing the text resets the search to the full list through the text-changed
            // handler.
            SearchEntry.Text = "";
        }
        protected override bool OnBackButtonPressed()
        {
            // Clears local-add mode, so the next time Next is used without the flag set it
            // replaces the template's exercises instead of merging.
            CurrentLog.Instance.IsAddingExerciseLocally = false;
            return base.OnBackButtonPressed();
        }
    }
}

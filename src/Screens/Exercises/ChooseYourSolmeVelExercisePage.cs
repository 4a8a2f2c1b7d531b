/*
 * Loads the user's exercises from the server into `exercises` in OnBeforeShow, keeps only system
 * exercises or only user-made ones according to the "ExerciseTypeList" setting, and groups them
 * into collapsible body-part sections in ExeList, which feeds ExpandableList. Rename and delete
 * change `exercises` only after the server confirms, then call UpdateExerciseList to rebuild
 * everything. When CurrentLog.Instance.SwapContext is set, the lists split into a section for the
 * source body part and an "Other exercises" section, and a tap records a swap instead of running
 * the exercise. Search filters exerciseItems, the flat list that UpdateExerciseList fills, so it
 * only finds anything after a load. Each row's context buttons show and hide six sibling views
 * picked by their index in the parent layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using SolmeVel.Screens.Subscription;
using SolmeVel.Screens.Workouts;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms;

namespace SolmeVel.Screens.Exercises
{
    public partial class ChooseYourSolmeVelExercisePage : SolmeVelPage
    {
        /// <summary>
        /// Filled in place and then assigned to ExpandableList.ItemsSource, so clearing it also
        /// empties the visible list until it is refilled.
        /// </summary>
        public ObservableRangeCollection<BodyPartSection> ExeList { get; set; } = new ObservableRangeCollection<BodyPartSection>();
        /// <summary>
        /// Flat filtered list that searches read from; in user-exercise mode it also holds an "add
        /// my own" placeholder as its last item.
        /// </summary>
        public ObservableCollection<ExerciceModel> exerciseItems = new ObservableCollection<ExerciceModel>();
        public ObservableCollection<ExerciceModel> exerciseItemsResult = new ObservableCollection<ExerciceModel>();

        /// <summary>
        /// OtherExerciseListView gets these as its source only when otherItems holds at least one
        /// item after a rebuild.
        /// </summary>
        public ObservableCollection<ExerciceModel> otherItems = new ObservableCollection<ExerciceModel>();
        public ObservableCollection<ExerciceModel> otherItemsResult = new ObservableCollection<ExerciceModel>();

        /// <summary>
        /// Stays null until the first successful load, and UpdateExerciseList returns at once while
        /// it is null.
        /// </summary>
        private List<ExerciceModel> exercises;

        public ChooseYourSolmeVelExercisePage()
        {
            InitializeComponent();

            this.BindingContext = this;

            // Stays hidden here; only UpdateExerciseList can give it a source.
            OtherExerciseListView.IsVisible = false;

            ExpandableList.ItemTapped += ExerciseListView_ItemTapped;


            RefreshLocalized();

            // Creates the setting with "0" (system exercises) so that later reads of its Value
            // never hit a missing setting.
            if (LocalDBManager.Instance.GetDBSetting("ExerciseTypeList") == null)
            {
                LocalDBManager.Instance.SetDBSetting("ExerciseTypeList", "0");

            }


            // Relabels the title, cancel button and search placeholder whenever a LocalizeUpdated
            // message arrives.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
        }


        /// <summary>
        /// Sets Opacity to 0 and then fades to 1 over 1000 ms, so each new Source fades in from
        /// invisible.
        /// </summary>
        private void StateImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var image = sender as Image;

            if (e.PropertyName.Equals(nameof(image.Source)))
            {
                image.Opacity = 0;
                image.FadeTo(1, 1000);
            }
        }


        private void RefreshLocalized()
        {
            Title = AppResources.ChooseYourExercise;

            this.BtnCancel.Text = AppResources.Cancel;

            this.SearchEntry.Placeholder = AppResources.SearchExercises;
        }


        /// <summary>
        /// Any failure in the fetch or the rebuild lands in the catch, which shows a connection
        /// alert and leaves the earlier list on screen.
        /// </summary>
        public async override void OnBeforeShow()
        {
            base.OnBeforeShow();

            if (LocalDBManager.Instance.GetDBSetting("ExerciseTypeList") == null)
            {
                LocalDBManager.Instance.SetDBSetting("ExerciseTypeList", "0");

            }


            try
            {
                // The server list is looked up by the email stored in the local settings.
                exercises = (await SolmeVelRestClient.Instance.GetUserExercise(LocalDBManager.Instance.GetDBSetting("email").Value)).Exercises;
                await UpdateExerciseList();
            }

            catch (Exception ex)
            {

                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.PleaseCheckInternetConnection, SolmeVel.Resx.AppResources.ConnectionError);
            }
        }


        /// <summary>
        /// Takes the tapped button's StackLayout and returns the row to its closed state: children
        /// 0 to 4 hidden, child 5 shown. It depends on the row having six children in that order.
        /// </summary>
        private void OnCancelClicked(object sender, EventArgs e)
        {
            var parent = (StackLayout)((Button)sender).Parent;
            parent.Children[0].IsVisible = false;
            parent.Children[1].IsVisible = false;
            parent.Children[2].IsVisible = false;
            parent.Children[3].IsVisible = false;

            parent.Children[4].IsVisible = false;
            parent.Children[5].IsVisible = true;
        }


        /// <summary>
        /// A user-made exercise shows children 0, 1 and 4, and a system exercise shows 0, 2 and 3.
        /// Both hide child 5, which OnCancelClicked shows again.
        /// </summary>
        private void OnContextMenuClicked(object sender, EventArgs e)
        {
            var parent = (StackLayout)((Button)sender).Parent;

            var model = (ExerciceModel)((Button)sender).CommandParameter;

            if (!model.IsSystemExercise)
            {
                parent.Children[0].IsVisible = true;
                parent.Children[1].IsVisible = true;
                parent.Children[2].IsVisible = false;
                parent.Children[3].IsVisible = false;
                parent.Children[4].IsVisible = true;
                parent.Children[5].IsVisible = false;
            }
            else
            {
                parent.Children[0].IsVisible = true;
                parent.Children[1].IsVisible = false;
                parent.Children[2].IsVisible = true;
                parent.Children[3].IsVisible = true;
                parent.Children[4].IsVisible = false;
                parent.Children[5].IsVisible = false;
            }
        }


        /// <summary>
        /// Users for whom App.IsV1UserTrial is false go to SubscriptionPage. For the others, Id -1
        /// is the "add my own" placeholder and opens the name prompt, and any other Id either
        /// finishes a pending swap or runs the exercise.
        /// </summary>
        private async void ExerciseListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (App.IsV1UserTrial)
            {
                if (((ExerciceModel)e.Item).Id != -1)
                {
                    if (CurrentLog.Instance.SwapContext != null)
                    {
                        var context = CurrentLog.Instance.SwapContext;

                        // Copies the chosen exercise into the pending swap, adds it to the app's
                        // saved swap list and saves, so the choice persists before navigation.
                        context.TargetExerciseId = ((ExerciceModel)e.Item).Id;
                        context.Label = ((ExerciceModel)e.Item).Label;
                        context.IsBodyweight = ((ExerciceModel)e.Item).IsBodyweight;
                        context.IsSystemExercise = ((ExerciceModel)e.Item).IsSystemExercise;
                        context.IsEasy = ((ExerciceModel)e.Item).IsEasy;
                        context.VideoUrl = ((ExerciceModel)e.Item).VideoUrl;

                        ((App)Application.Current).SwapExericesContexts.Swaps.Add(context);
                        ((App)Application.Current).SwapExericesContexts.SaveContexts();

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await PagesFactory.PushAsync<CyravioChooseYourWorkoutExercisePage>(false);
                            // SwapContext is cleared only after the push finishes, on the main
                            // thread. The return skips RunExercise, so a swap tap never starts the
                            // exercise.
                            CurrentLog.Instance.SwapContext = null;

                        });
                        return;
                    }

                    // Marks the run as started from this exercise list before RunExercise is
                    // called.
                    CurrentLog.Instance.IsFromExercise = true;
                    await RunExercise((ExerciceModel)e.Item);
                }
                else
                {
                    AddMyOwnExercise();
                }
            }
            else
            {
                await PagesFactory.PushAsync<SubscriptionPage>();
            }
        }


        /// <summary>
        /// Opens a cancellable name prompt whose result goes to AddExercisesAction.
        /// </summary>
        void AddMyOwnExercise()
        {
            var config = new Acr.UserDialogs.PromptConfig
            {
                InputType = Acr.UserDialogs.InputType.Default,
                IsCancellable = true,
                Title = SolmeVel.Resx.AppResources.NewExercise,
                Placeholder = SolmeVel.Resx.AppResources.TapToEnterName,
                OkText = SolmeVel.Resx.AppResources.Add,
                OnAction = AddExercisesAction
            };

            Acr.UserDialogs.UserDialogs.Instance.Prompt(config);
        }


        /// <summary>
        /// The prompt title quotes the current label; only an OK response passes the entered text
        /// on to RenameExercisesAction.
        /// </summary>
        public void OnRename(object sender, EventArgs e)
        {
            var send = (Button)sender;
            var model = (ExerciceModel)send.CommandParameter;

            var config = new Acr.UserDialogs.PromptConfig
            {
                InputType = Acr.UserDialogs.InputType.Default,
                IsCancellable = true,
                Title = $"{SolmeVel.Resx.AppResources.RenameExercise} \"{model.Label}\"",
                Placeholder = SolmeVel.Resx.AppResources.TapToEnterNewName,
                OkText = SolmeVel.Resx.AppResources.Rename,
                OnAction = response =>
                {
                    if (response.Ok)
                    {
                        RenameExercisesAction(((Button)sender), model, response.Text);
                    }
                }
            };

            Acr.UserDialogs.UserDialogs.Instance.Prompt(config);
        }


        /// <summary>
        /// The label is set on the model before the server call, so the object keeps the new text
        /// even if the call fails or returns false. On success the item is removed and put back at
        /// the same index in `exercises` and the list is rebuilt; if the model is not in
        /// `exercises` (index -1), nothing is rebuilt.
        /// </summary>
        public async void RenameExercisesAction(Button sender, ExerciceModel model, String newLabel)
        {
            int itemIndex = exercises.IndexOf(model);

            model.Label = newLabel;
            try
            {
                var resultModel = await SolmeVelRestClient.Instance.RenameExercise(model);
                if (resultModel.Result)
                {
                    if (itemIndex >= 0)
                    {
                        exercises.RemoveAt(itemIndex);
                        exercises.Insert(itemIndex, model);
                        await UpdateExerciseList();
                    }

                }
            }
            catch (Exception ex)
            {

                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.PleaseCheckInternetConnection, SolmeVel.Resx.AppResources.Error);
            }
        }


        /// <summary>
        /// The index is read before the await. After a rebuild exerciseItemsResult is the same
        /// instance as exerciseItems, so this removal also removes the item from the search source.
        /// </summary>
        public async void DeleteExercisesAction(ExerciceModel model)
        {
            // The item is dropped only after the server confirms, and the sections in ExeList are
            // then rebuilt.
            var itemIndex = exerciseItemsResult.IndexOf(model);

            try
            {
                var resultModel = await SolmeVelRestClient.Instance.DeleteExercise(model);
                if (resultModel.Result)
                {
                    if (itemIndex >= 0)
                    {
                        exerciseItemsResult.RemoveAt(itemIndex);
                    }
                    // The null-conditional guards the case where no load has succeeded yet. With
                    // `exercises` null, UpdateExerciseList then returns without rebuilding.
                    exercises?.Remove(model);
                    await UpdateExerciseList();
                }
            }
            catch (Exception ex)
            {

                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.PleaseCheckInternetConnection, SolmeVel.Resx.AppResources.Error);
            }
        }


        /// <summary>
        /// Asks for confirmation with the exercise name in the message; only an OK answer calls
        /// DeleteExercisesAction.
        /// </summary>
        public void OnDelete(object sender, EventArgs e)
        {
            var send = (Button)sender;
            var model = (ExerciceModel)send.CommandParameter;

            var config = new Acr.UserDialogs.ConfirmConfig
            {
                Title = SolmeVel.Resx.AppResources.DeleteExercise,
                Message = $"{SolmeVel.Resx.AppResources.PermanentlyDelete} \"{model.Label}\"?",
                OkText = SolmeVel.Resx.AppResources.Delete,
                CancelText = SolmeVel.Resx.AppResources.Cancel,
                OnAction = (obj) =>
                {
                    if (obj)
                    {
                        DeleteExercisesAction((model));
                    }
                }
            };

            Acr.UserDialogs.UserDialogs.Instance.Confirm(config);
        }


        /// <summary>
        /// After the server reset, stores the local time minus one day under two keys built from
        /// the Id, for example Id 42 gives "NbRepsGeneratedTime42Normal" and
        /// "NbRepsGeneratedTime42RestPause".
        /// </summary>
        public async void ResetExercisesAction(ExerciceModel model)
        {
            await SolmeVelRestClient.Instance.ResetExercise(model);

            LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + model.Id + "Normal", DateTime.Now.AddDays(-1).ToString());
            LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + model.Id + "RestPause", DateTime.Now.AddDays(-1).ToString());
        }


        /// <summary>
        /// The exercise is handed to the video page through CurrentLog.Instance.VideoExercise. The
        /// row collapses only after the push completes.
        /// </summary>
        public async void OnVideo(object sender, EventArgs e)
        {
            var send = (Button)sender;
            CurrentLog.Instance.VideoExercise = (ExerciceModel)send.CommandParameter;
            await PagesFactory.PushAsync<ExerciseVideoPage>();

            OnCancelClicked(sender, e);
        }


        /// <summary>
        /// Despite the handler name, this opens ExerciseSettingsPage for the exercise stored in
        /// WorkoutTemplateCurrentExercise; it does not call ResetExercisesAction.
        /// </summary>
        public async void OnReset(object sender, EventArgs e)
        {
            var send = (Button)sender;
            var model = (ExerciceModel)send.CommandParameter;
            CurrentLog.Instance.WorkoutTemplateCurrentExercise = model;
            await PagesFactory.PushAsync<ExerciseSettingsPage>();

            OnCancelClicked(sender, e);
        }


        void OnBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();
            // Returns early when a cell's binding context is null, before the cast to
            // ExerciceModel.
            if (((BindableObject)sender).BindingContext == null) return;
            var itemTappedModel = ((ExerciceModel)((BindableObject)sender).BindingContext);
            var readOnly = itemTappedModel.IsSystemExercise;
        }


        private void Section_Tapped(object sender, EventArgs e)
        {
            // The tapped header's binding context is its BodyPartSection; flipping Expanded opens
            // or closes that section.
            var section = (BodyPartSection)(((Layout<Xamarin.Forms.View>)sender).BindingContext);

            section.Expanded = !section.Expanded;
        }


        /// <summary>
        /// Clears every list and ExeList, then rebuilds them from `exercises` filtered by the
        /// current type setting.
        /// </summary>
        async Task UpdateExerciseList()
        {

            if (exercises == null)
            {
                return;
            }

            exerciseItems.Clear();
            exerciseItemsResult.Clear();
            otherItems.Clear();
            otherItemsResult.Clear();

            ExeList.Clear();
            List<ExerciceModel> model;
            // Any value other than "0" selects user-made exercises.
            if (LocalDBManager.Instance.GetDBSetting("ExerciseTypeList").Value == "0")
            {
                model = exercises.Where(e => e.IsSystemExercise).ToList();
            }
            else
            {
                model = exercises.Where(e => e.IsSystemExercise == false).ToList();

            }

            // Only the first exercise with BodyPartId 1 is moved to 2. With two such exercises,
            // the second stays in group 1. The change is made on the shared objects in
            // `exercises`, so it persists.
            var skycraper = model.Where(x => x.BodyPartId == 1).FirstOrDefault();
            if (skycraper != null)
            {
                skycraper.BodyPartId = 2;
            }



            // In swap mode with a source body part, the code always adds two sections, even when
            // they are empty. The source part's section is expanded, and "Other exercises" is
            // collapsed and ordered by BodyPartId. In every other case OtherExeStack is hidden,
            // ExeList stays empty, and the grouping below runs instead.
            if (CurrentLog.Instance.SwapContext != null)
            {
                var swapContext = CurrentLog.Instance.SwapContext;

                if (swapContext.SourceBodyPartId != null)
                {
                    var swapList = model.Where(x => x.BodyPartId == swapContext.SourceBodyPartId).ToList();
                    var otherList = model.Where(x => x.BodyPartId != swapContext.SourceBodyPartId).ToList();
                    var section = new BodyPartModel()
                    {
                        Label = AppThemeConstants.GetBodyPartName(swapContext.SourceBodyPartId) + " exercises"
                    };

                    foreach (var item in swapList)
                    {
                        section.Exercices.Add(item);
                    }

                    var section0 = new BodyPartSection(section, expand: true);
                    ExeList.Add(section0);

                    var section2 = new BodyPartModel()
                    {
                        Label = "Other exercises"
                    };

                    foreach (var item in otherList.OrderBy(x => x.BodyPartId))
                    {
                        section2.Exercices.Add(item);
                    }

                    var section3 = new BodyPartSection(section2, expand: false);
                    ExeList.Add(section3);


                    this.ExpandableList.ItemsSource = ExeList;
                }
                else
                {
                    this.OtherExeStack.IsVisible = false;
                   
                }
            }
            else
            {
                this.OtherExeStack.IsVisible = false;

            }
            if (ExeList.Count == 0)
            {
                // GroupBy keeps the order in which each BodyPartId first appears, and every
                // section starts collapsed.
                foreach (var item in (model.GroupBy(x => x.BodyPartId).ToList()))
                {
                    var section = new BodyPartModel()
                    {
                        Label = AppThemeConstants.GetBodyPartName(item.Key)
                    };

                    foreach (var itemSection in item)
                    {
                        section.Exercices.Add(itemSection);
                    }

                    var section0 = new BodyPartSection(section, false);
                    ExeList.Add(section0);
                }
                this.ExpandableList.ItemsSource = ExeList;
            }



            foreach (var item in model)
            {
                exerciseItems.Add(item);
            }

            // The placeholder (Id -1, BodyPartId 1) is added only to exerciseItems, not to
            // ExeList. It appears in a section only after a search rebuilds the sections from
            // exerciseItems.
            if (LocalDBManager.Instance.GetDBSetting("ExerciseTypeList").Value == "1")
            {
                ExerciceModel exerciceAdd = new ExerciceModel();
                exerciceAdd.Id = -1;
                exerciceAdd.Label = SolmeVel.Resx.AppResources.AddMyOwn;
                exerciceAdd.IsSystemExercise = true;
                exerciceAdd.BodyPartId = 1;
                exerciseItems.Add(exerciceAdd);
            }

            // From here on both fields refer to the same collection.
            exerciseItemsResult = exerciseItems;
            if (otherItems.Count > 0)
            {
                otherItemsResult = otherItems;
                OtherExerciseListView.ItemsSource = otherItemsResult;
            }


        }


        /// <summary>
        /// Insert at Count - 1 places the new exercise just before the placeholder, which this
        /// relies on being last. In "0" mode there is no placeholder, so it lands before the last
        /// real item. An empty list gives index -1, and the resulting throw ends in the error
        /// alert. The new exercise is not added to `exercises` and is run at once.
        /// </summary>
        private async void AddExercisesAction(Acr.UserDialogs.PromptResult response)
        {
            if (response.Ok)
            {
                try
                {
                    var newExercise = await SolmeVelRestClient.Instance.CreateNewExercise(new AddUserExerciseModel()
                    {
                        Username = LocalDBManager.Instance.GetDBSetting("email").Value,
                        ExerciseName = response.Text
                    });

                    exerciseItems.Insert(exerciseItems.Count() - 1, newExercise);
                    await RunExercise(newExercise);

                }
                catch (Exception ex)
                {

                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.PleaseCheckInternetConnection, SolmeVel.Resx.AppResources.Error);
                }
            }
        }


        /// <summary>
        /// Matches Label case-insensitively as a substring of exerciseItems; for example "PRESS"
        /// matches "Bench press". Empty text matches every item. The sections are rebuilt the same
        /// way as in UpdateExerciseList, except that here every section starts expanded.
        /// </summary>
        void Handle_SearchTextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            ExeList.Clear();
            var model = exerciseItems.Where(x => x.Label.ToLowerInvariant().Contains(e.NewTextValue.ToLowerInvariant())).ToList();

            if (CurrentLog.Instance.SwapContext != null)
            {
                var swapContext = CurrentLog.Instance.SwapContext;

                if (swapContext.SourceBodyPartId != null)
                {
                    var swapList = model.Where(x => x.BodyPartId == swapContext.SourceBodyPartId).ToList();
                    var otherList = model.Where(x => x.BodyPartId != swapContext.SourceBodyPartId).ToList();
                    var section = new BodyPartModel()
                    {
                        Label = AppThemeConstants.GetBodyPartName(swapContext.SourceBodyPartId) + " exercises"
                    };

                    foreach (var item in swapList)
                    {
                        section.Exercices.Add(item);
                    }

                    var section0 = new BodyPartSection(section, expand: true);
                    ExeList.Add(section0);

                    var section2 = new BodyPartModel()
                    {
                        Label = "Other exercises"
                    };

                    foreach (var item in otherList.OrderBy(x => x.BodyPartId))
                    {
                        section2.Exercices.Add(item);
                    }

                    var section3 = new BodyPartSection(section2, expand: true);
                    ExeList.Add(section3);


                    // The list source is set on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ExpandableList.ItemsSource = ExeList;

                    });
                }
                else
                {
                    this.OtherExeStack.IsVisible = false;
                }

            }



            if (ExeList.Count == 0)
            {
                foreach (var item in (model.GroupBy(x => x.BodyPartId).ToList()))
                {

                    var section = new BodyPartModel()
                    {
                        Label = AppThemeConstants.GetBodyPartName(item.Key)
                    };

                    foreach (var itemSection in item)
                    {
                        section.Exercices.Add(itemSection);
                    }

                    var section0 = new BodyPartSection(section, expand: true);
                    ExeList.Add(section0);
                }
                Device.BeginInvokeOnMainThread(() =>
                {


                    this.ExpandableList.ItemsSource = ExeList;


                });


            }



            // The cancel button is shown only while the search text is not empty.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (e.NewTextValue.Length > 0)
                {
                    BtnCancel.IsVisible = true;
                }
                else
                {
                    BtnCancel.IsVisible = false;
                }


            });


        }


        /// <summary>
        /// Empty search text matches every exercise, which restores the full grouped list and hides
        /// BtnCancel.
        /// </summary>
        void Handle_CancelTapped(object sender, EventArgs e)
        {
            SearchEntry.Text = "";
        }
    }
}

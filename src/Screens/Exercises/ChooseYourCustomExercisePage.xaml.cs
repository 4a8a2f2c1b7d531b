/*
 * Shows the user's exercises grouped by body part, lets the user train, swap, rename, delete,
 * configure or search them, and walks the user through creating a new one. OnBeforeShow loads the
 * full list from the server into exercises, and UpdateExerciseList rebuilds the grouped ExeList
 * and the flat exerciseItems from it; search then regroups exerciseItems without going back to the
 * server. When CurrentLog.Instance.SwapContext is set, tapping a row records a swap instead of
 * running the exercise. Creating an exercise is a chain of dialogs that fills the shared
 * newAddUserExercise draft in order: name, bodyweight, difficulty popup, body part, sides, reps or
 * seconds. The last step sends the draft to the server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using SolmeVel.Screens.Subscription;
using SolmeVel.Screens.Workouts;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.Exercises
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseYourCustomExercisePage : SolmeVelPage
    {
        /// <summary>
        /// Full exercise list returned by the server. It stays null until OnBeforeShow succeeds,
        /// and UpdateExerciseList does nothing while it is null.
        /// </summary>
        private List<ExerciceModel> exercises;

        /// <summary>
        /// Grouped sections bound to ExpandableList. It is cleared and refilled by both
        /// UpdateExerciseList and the search handler.
        /// </summary>
        public ObservableRangeCollection<BodyPartSection> ExeList { get; set; } = new ObservableRangeCollection<BodyPartSection>();
        /// <summary>
        /// Draft filled step by step by the creation dialogs and sent by FinalCreateExercise. Each
        /// new name prompt replaces it with a fresh object.
        /// </summary>
        AddUserExerciseModel newAddUserExercise;
        /// <summary>
        /// Flat list of the exercises currently eligible for display. The search handler filters
        /// this list, not exercises.
        /// </summary>
        public ObservableCollection<ExerciceModel> exerciseItems = new ObservableCollection<ExerciceModel>();
        /// <summary>
        /// After UpdateExerciseList this field points at the same collection object as
        /// exerciseItems.
        /// </summary>
        public ObservableCollection<ExerciceModel> exerciseItemsResult = new ObservableCollection<ExerciceModel>();

        public ChooseYourCustomExercisePage()
        {
            InitializeComponent();

            // The page is its own binding source, so the XAML can bind to ExeList and the other
            // public members.
            BindingContext = this;

            this.ExpandableList.ItemTapped += ExerciseListView_ItemTapped;

            RefreshLocalized();

            // Seeds the setting with "0" on first use so later reads of ExerciseTypeList find a
            // value.
            if (LocalDBManager.Instance.GetDBSetting("ExerciseTypeList") == null)
            {
                LocalDBManager.Instance.SetDBSetting("ExerciseTypeList", "0");
            }

            // Re-applies the translated texts whenever a LocalizeUpdated message is published
            // while the page is alive.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (message) =>
            {
                RefreshLocalized();
            });
        }

        private void StateImage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Fades the image in over 1000 ms each time its Source changes: opacity drops to 0,
            // then animates back to 1.
            if (e.PropertyName.Equals("Source"))
            {
                // Image source changed
                (sender as Image).Opacity = 0;
                (sender as Image).FadeTo(1d, 1000);
            }
        }

        void RefreshLocalized()
        {
            Title = AppResources.ChooseYourExercise;

            BtnCancel.Text = AppResources.Cancel;
            SearchEntry.Placeholder = AppResources.SearchExercises;
        }

        /// <summary>
        /// Runs before the page is shown. It reloads the user's exercises from the server on each
        /// showing and then rebuilds the list.
        /// </summary>
        public override async void OnBeforeShow()
        {
            base.OnBeforeShow();

            if (LocalDBManager.Instance.GetDBSetting("ExerciseTypeList") == null)
            {
                LocalDBManager.Instance.SetDBSetting("ExerciseTypeList", "0");
            }

            DependencyService.Get<IFirebase>().SetScreenName("choose_your_custom_exercise_page");

            try
            {
                // Cleared before loading because the full reload below already reflects any body
                // part change. This stops OnAppearing from rebuilding a second time.
                CurrentLog.Instance.IsBodyPartUpdated = false;

                // Fetches the exercises of the user whose email is stored in local settings.
                var workoutTemplateResult = await SolmeVelRestClient.Instance.GetUserExercise(LocalDBManager.Instance.GetDBSetting("email").Value);
                exercises = workoutTemplateResult.Exercises;

                await UpdateExerciseList();
            }
            catch (Exception e)
            {
                // Any failure, in the request or in the rebuild, is reported as a connection
                // problem and leaves the previous list in place.
                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError, null);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Rebuilds from the in-memory list, without a server call, only when another part of
            // the app has set this flag.
            if (CurrentLog.Instance.IsBodyPartUpdated)
            {
                CurrentLog.Instance.IsBodyPartUpdated = false;

                await UpdateExerciseList();
            }
        }

        /// <summary>
        /// Hides the context-menu buttons and shows the sixth child again. It needs the button's
        /// parent StackLayout to have at least six children, in the order the context menu uses.
        /// </summary>
        void OnCancelClicked(object sender, EventArgs e)
        {
            StackLayout sl = (StackLayout)((Button)sender).Parent;
            sl.Children[0].IsVisible = false;
            sl.Children[1].IsVisible = false;
            sl.Children[2].IsVisible = false;
            sl.Children[3].IsVisible = false;
            sl.Children[4].IsVisible = false;
            sl.Children[5].IsVisible = true;
        }

        /// <summary>
        /// Opens the row's context menu. Custom exercises show children 0, 1 and 3, and system
        /// exercises show 0, 2 and 3. Child 5 is hidden until OnCancelClicked restores it.
        /// </summary>
        void OnContextMenuClicked(object sender, EventArgs e)
        {
            StackLayout sl = (StackLayout)((Button)sender).Parent;

            if (!((ExerciceModel)((Button)sender).CommandParameter).IsSystemExercise)
            {
                sl.Children[0].IsVisible = true;
                sl.Children[1].IsVisible = true;
                sl.Children[2].IsVisible = false;
                sl.Children[3].IsVisible = true;
                sl.Children[4].IsVisible = false;
                sl.Children[5].IsVisible = false;
            }
            else
            {
                sl.Children[0].IsVisible = true;
                sl.Children[1].IsVisible = false;
                sl.Children[2].IsVisible = true;
                sl.Children[3].IsVisible = true;
                sl.Children[4].IsVisible = false;
                sl.Children[5].IsVisible = false;
            }
        }



        /// <summary>
        /// Stores the exercise for the video page, opens that page, then closes the row menu using
        /// the same button as sender.
        /// </summary>
        public async void OnVideo(object sender, EventArgs e)
        {
            CurrentLog.Instance.VideoExercise = (ExerciceModel)((Button)sender).CommandParameter;

            await PagesFactory.PushAsync<ExerciseVideoPage>(false);
            OnCancelClicked(sender, e);
        }

        private async void ExerciseListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // When this flag is false, any tap opens the subscription page and nothing else
            // happens.
            if (!App.IsV1UserTrial)
            {
                await PagesFactory.PushAsync<SubscriptionPage>(false);
                return;
            }

            // Id -1 marks the row that starts creating a new exercise. Tapping a regular exercise
            // when there is no SwapContext trains it.
            if (((ExerciceModel)e.Item).Id != -1) // Not an Add new exercise row
            {
                // A pending swap turns the tap into a choice of replacement. The target's id and
                // display properties are copied into the swap context before it is stored.
                if (CurrentLog.Instance.SwapContext != null)
                {
                    // Save Swap
                    var newContext = CurrentLog.Instance.SwapContext;
                    newContext.TargetExerciseId = ((ExerciceModel)e.Item).Id;
                    var targetExercise = ((ExerciceModel)e.Item);
                    newContext.Label = targetExercise.Label;
                    newContext.IsBodyweight = targetExercise.IsBodyweight;
                    newContext.IsSystemExercise = targetExercise.IsSystemExercise;
                    newContext.IsEasy = targetExercise.IsEasy;
                    newContext.VideoUrl = targetExercise.VideoUrl;
                    newContext.IsTimeBased = targetExercise.IsTimeBased;
                    newContext.IsPlate = targetExercise.IsPlate;
                    newContext.IsUnilateral = targetExercise.IsUnilateral;

                    ((App)Application.Current).SwapExericesContexts.Swaps.Add(newContext);
                    ((App)Application.Current).SwapExericesContexts.SaveContexts();

                    // The page is pushed on the main thread, and SwapContext is cleared only after
                    // the push, so the next tap on this page is no longer treated as a swap.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PagesFactory.PushAsync<CyravioChooseYourWorkoutExercisePage>(false);

                        CurrentLog.Instance.SwapContext = null;
                    });
                    return;
                }
                // Marks that the run starts from this list before handing the exercise to
                // RunExercise.
                CurrentLog.Instance.IsFromExercise = true;
                await RunExercise((ExerciceModel)e.Item);
            }
            else
            {
                AddMyOwnExercise();
            }
        }

        /// <summary>
        /// First step of the creation chain. When the user confirms the name, AddExercisesAction
        /// continues with it.
        /// </summary>
        void AddMyOwnExercise()
        {
            var addExerciseConfig = new PromptConfig()
            {
                InputType = InputType.Name,
                IsCancellable = true,
                Title = AppResources.NewExercise,
                Message = AppResources.LetsNameYourNewExercise,
                Placeholder = AppResources.TapHereToEnterName,
                OkText = AppResources.Create,
                OnAction = AddExercisesAction
            };
            // Name_OnTextChanged from AllExercisesView reacts to the typed text in both the create
            // and rename prompts.
            addExerciseConfig.OnTextChanged += AllExercisesView.Name_OnTextChanged;
            UserDialogs.Instance.Prompt(addExerciseConfig);
        }

        /// <summary>
        /// Prompts for a new name. The rename runs only when the user presses OK; on cancel the
        /// model is left untouched.
        /// </summary>
        public void OnRename(object sender, EventArgs e)
        {
            Button b = (Button)sender;

            ExerciceModel model = (ExerciceModel)b.CommandParameter;

            var renameExerciseConfig = new PromptConfig()
            {
                InputType = InputType.Default,
                IsCancellable = true,
                Title = $"{AppResources.RenameExercise} \"{model.Label}\"",
                Placeholder = AppResources.EnterNewName,
                OkText = AppResources.Rename,
                OnAction = (response) =>
                {
                    // Cancel/OK/etc
                    if (response.Ok)
                    {
                        RenameExercisesAction((Button)sender, model, response.Text);
                    }
                }
            };
            renameExerciseConfig.OnTextChanged += AllExercisesView.Name_OnTextChanged;
            UserDialogs.Instance.Prompt(renameExerciseConfig);
        }

        /// <summary>
        /// The position is taken before the label changes. The label is assigned first because the
        /// request sends the model object itself.
        /// </summary>
        public async void RenameExercisesAction(Button sender, ExerciceModel model, string newLabel)
        {
            var itemIndex = exercises.IndexOf(model);

            model.Label = newLabel;

            var result = await SolmeVelRestClient.Instance.RenameExercise(model);
            if (result.Result)
            {
                // The list is updated only when the model was found in exercises. Removing and
                // reinserting the object at the same index keeps its place, and the rebuild then
                // shows the new name.
                if (itemIndex >= 0)
                {
                    exercises.RemoveAt(itemIndex);
                    exercises.Insert(itemIndex, model);

                    await UpdateExerciseList();
                }
            }
        }

        /// <summary>
        /// The index is read before any change. After the server confirms the delete, the model is
        /// removed from the flat lists and from exercises, and the groups are rebuilt.
        /// </summary>
        public async void DeleteExercisesAction(ExerciceModel model)
        {
            var itemIndex = exerciseItemsResult.IndexOf(model);

            //delete swap on workout if exist
            try
            {
                // First throws when no swap targets this exercise in the current workout, and the
                // catch below treats that as nothing to remove. A null current workout template
                // also throws and lands there.
                var tmp = ((App)Application.Current).SwapExericesContexts.Swaps.First(s => s.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id && s.TargetExerciseId == model.Id);
                if (((App)Application.Current).SwapExericesContexts.Swaps.Contains(tmp))
                {
                    ((App)Application.Current).SwapExericesContexts.Swaps.Remove(tmp);
                    ((App)Application.Current).SwapExericesContexts.SaveContexts();
                }
            }
            catch (Exception)
            {
                // not on this workout
            }

            var result = await SolmeVelRestClient.Instance.DeleteExercise(model);
            if (result.Result)
            {
                exerciseItemsResult.RemoveAt(itemIndex);
                exerciseItems.Remove(model);
                exercises?.Remove(model);
                await UpdateExerciseList();
            }
        }

        /// <summary>
        /// Asks for confirmation with the exercise name. DeleteExercisesAction runs only when the
        /// user accepts.
        /// </summary>
        public void OnDelete(object sender, EventArgs e)
        {
            Button b = (Button)sender;
            ExerciceModel model = (ExerciceModel)b.CommandParameter;

            var confirmConfig = new ConfirmConfig()
            {
                Title = AppResources.DeleteExercise,
                Message = $"{AppResources.PermanentlyDelete} \"{model.Label}\"?",
                OkText = AppResources.Delete,
                CancelText = AppResources.Cancel,
                OnAction = (obj) =>
                {
                    if (obj)
                    {
                        DeleteExercisesAction(model);
                    }
                }
            };
            UserDialogs.Instance.Confirm(confirmConfig);
        }

        /// <summary>
        /// Resets the exercise on the server, then backdates both stored rep-generation times for
        /// this exercise id by one day. The times are written as DateTime.ToString text in the
        /// current culture.
        /// </summary>
        public async void ResetExercisesAction(ExerciceModel model)
        {
            await SolmeVelRestClient.Instance.ResetExercise(model);

            LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + model.Id + "Normal", DateTime.Now.AddDays(-1).ToString());
            LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + model.Id + "RestPause", DateTime.Now.AddDays(-1).ToString());
        }

        /// <summary>
        /// Despite its name, this opens a settings page for the row's exercise. System exercises go
        /// to ExerciseSettingsPage, and custom ones go to ExerciseCustomSettingsPage after this
        /// page's type is recorded in CurrentLog. The row menu is closed afterwards.
        /// </summary>
        public async void OnReset(object sender, EventArgs e)
        {
            ExerciceModel model = (ExerciceModel)((Button)sender).CommandParameter;
            
            CurrentLog.Instance.WorkoutTemplateCurrentExercise = model;

            if(((ExerciceModel)((Button)sender).CommandParameter).IsSystemExercise)
                await PagesFactory.PushAsync<ExerciseSettingsPage>(false);
            else
            {
                CurrentLog.Instance.ExerciseSettingsPage = this.GetType();
                await PagesFactory.PushAsync<ExerciseCustomSettingsPage>(false);
            }

            
            OnCancelClicked(sender, e);
        }

        /// <summary>
        /// Calls the base handler. The null check returns early, and nothing follows it either way.
        /// </summary>
        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();
            if (((Element)sender).BindingContext == null)
            {
                return;
            }
        }

        private void Section_Tapped(object sender, EventArgs e)
        {
            // The tapped header's BindingContext is its BodyPartSection, and flipping Expanded
            // shows or hides that section's rows.
            var section = (BodyPartSection)((StackLayout)sender).BindingContext;
            section.Expanded = !section.Expanded;
        }

        private void NewExerciseTapped(object sender, EventArgs e)
        {
            AddMyOwnExercise();
        }

        /// <summary>
        /// Rebuilds ExeList and exerciseItems from exercises. Example: custom A and C in body part
        /// 2 and system B in part 3, with no swap, give one section for part 2 holding A and C.
        /// With a swap whose source part is 3, all three are eligible: one section holds B, and
        /// "Other exercises" holds A and C.
        /// </summary>
        async Task UpdateExerciseList()
        {
            if (exercises == null)
            {
                return;
            }

            exerciseItems.Clear();
            exerciseItemsResult.Clear();

            ExeList.Clear();

            // Every exercise in a swap, one's own otherwise. Iterates a copy, so additions to
            // exercises made later do not change this pass.
            var exos = exercises.Where(x => CurrentLog.Instance.SwapContext != null || !x.IsSystemExercise).ToList();

            // Swap mode with a known source body part gives exactly two sections. The source
            // section is passed true and the other section is passed false, and the other
            // exercises are ordered by body part id.
            if (CurrentLog.Instance.SwapContext != null)
            {
                var currentContext = CurrentLog.Instance.SwapContext;
                if (currentContext.SourceBodyPartId != null)
                {
                    var matchingExos = exos.Where(x => x.BodyPartId == currentContext.SourceBodyPartId).ToList();
                    var otherExos = exos.Where(x => x.BodyPartId != currentContext.SourceBodyPartId).ToList();

                    var sourceBodyPart = new BodyPartModel()
                    {
                        Label = AppThemeConstants.GetBodyPartName(currentContext.SourceBodyPartId) + " exercises"
                    };
                    foreach (var exo in matchingExos)
                    {
                        sourceBodyPart.Exercices.Add(exo);
                    }
                    var sourceSection = new BodyPartSection(sourceBodyPart, true);
                    ExeList.Add(sourceSection);

                    var otherBodyPart = new BodyPartModel()
                    {
                        Label = "Other exercises"
                    };
                    foreach (var exo in otherExos.OrderBy(x => x.BodyPartId))
                    {
                        otherBodyPart.Exercices.Add(exo);
                    }
                    var otherSection = new BodyPartSection(otherBodyPart, false);
                    ExeList.Add(otherSection);

                    ExpandableList.ItemsSource = ExeList;
                }
            }

            // Used when there is no swap, or when the swap has no source body part. This makes one
            // section per body part id, in the order the ids first appear, and every section is
            // passed false.
            if (ExeList.Count == 0)
            {
                var byGroupedExos = exos.GroupBy(x => x.BodyPartId).ToList();
                foreach (var exoGroup in byGroupedExos)
                {
                    var body = new BodyPartModel()
                    {
                        Label = AppThemeConstants.GetBodyPartName(exoGroup.Key)
                    };

                    foreach (var exo in exoGroup)
                    {
                        body.Exercices.Add(exo);
                    }

                    var se = new BodyPartSection(body, false);
                    ExeList.Add(se);
                }
                ExpandableList.ItemsSource = ExeList;
            }

            // The flat list gets the same eligible exercises, and search filters it later.
            foreach (var ex in exos) // add custom
            {
                exerciseItems.Add(ex);
            }

            exerciseItemsResult = exerciseItems;
        }

        /// <summary>
        /// Second step of the creation chain. It runs only when the name prompt was accepted, then
        /// asks whether the exercise is bodyweight.
        /// </summary>
        async void AddExercisesAction(PromptResult response)
        {

            if (response.Ok)
            {

                try
                {
                    var bodyweightConfirm = new ConfirmConfig()
                    {
                        Title = AppResources.IsThisABodyweightExercise,
                        OkText = AppResources.YesBodyweight,
                        CancelText = AppResources.No,
                        OnAction = async (ok) =>
                        {

                            // A fresh draft is built from the stored email, the typed name and the
                            // bodyweight answer. Any earlier draft is dropped.
                            newAddUserExercise = new AddUserExerciseModel
                            {
                                Username = LocalDBManager.Instance.GetDBSetting("email").Value,
                                ExerciseName = response.Text,
                                IsBodyweight = ok,

                            };

                            AskForIsEasy(newAddUserExercise);

                        }

                    };
                    // The confirm dialog opens 100 ms after the name prompt's callback instead of
                    // inside it.
                    await Task.Delay(100);
                    UserDialogs.Instance.Confirm(bodyweightConfirm);

                }
                catch (Exception e)
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.Error);
                }

            }
        }

        /// <summary>
        /// Stores the draft and only shows the difficulty popup. The chain continues in whichever
        /// of the three tap handlers the user picks.
        /// </summary>
        private async void AskForIsEasy(AddUserExerciseModel newUserExercise)
        {
            newAddUserExercise = newUserExercise;

            EasyPopupStack.IsVisible = true;
            return;
        }

        /// <summary>
        /// Hardest choice: leaves both IsMedium and IsEasy at their defaults.
        /// </summary>
        void HardAction_Tapped(object sender, EventArgs e)
        {
            EasyPopupStack.IsVisible = false;
            CreateNewExercise();
        }

        /// <summary>
        /// Sets IsMedium on the draft before moving on to the body part choice.
        /// </summary>
        void EasierAction_Tapped(object sender, EventArgs e)
        {
            EasyPopupStack.IsVisible = false;
            newAddUserExercise.IsMedium = true;
            CreateNewExercise();
        }

        /// <summary>
        /// Sets IsEasy on the draft before moving on to the body part choice.
        /// </summary>
        void EasiestAction_Tapped(object sender, EventArgs e)
        {
            EasyPopupStack.IsVisible = false;
            newAddUserExercise.IsEasy = true;
            CreateNewExercise();
        }

        /// <summary>
        /// Offers the body parts in an action sheet. Each entry writes its body part id into the
        /// draft and continues with CreateExercise, and the sheet has no action of its own that
        /// creates anything.
        /// </summary>
        async void CreateNewExercise()
        {

            var actionSheetConfig = new ActionSheetConfig();

            actionSheetConfig.Add("Neck", () =>
            {
                newAddUserExercise.BodyPartId = 10;
                CreateExercise();

            });
            actionSheetConfig.Add("Shoulders", () =>
            {
                newAddUserExercise.BodyPartId = 2;
                CreateExercise();
            });
            actionSheetConfig.Add("Chest", () =>
            {
                newAddUserExercise.BodyPartId = 3;
                CreateExercise();
            });
            actionSheetConfig.Add("Back", () =>
            {
                newAddUserExercise.BodyPartId = 4;
                CreateExercise();

            });
            actionSheetConfig.Add("Biceps", () =>
            {
                newAddUserExercise.BodyPartId = 5;
                CreateExercise();
            });
            actionSheetConfig.Add("Triceps", () =>
            {
                newAddUserExercise.BodyPartId = 6;
                CreateExercise();

            });

            actionSheetConfig.Add("Forearm", () =>
            {
                newAddUserExercise.BodyPartId = 11;
                CreateExercise();
            });



            actionSheetConfig.Add("Abs", () =>
            {
                newAddUserExercise.BodyPartId = 7;
                CreateExercise();
            });
            actionSheetConfig.Add("Legs", () =>
            {
                newAddUserExercise.BodyPartId = 8;
                CreateExercise();
            });
            actionSheetConfig.Add("Calves", () =>
            {
                newAddUserExercise.BodyPartId = 9;
                CreateExercise();
            });

            actionSheetConfig.SetTitle("Body part");

            UserDialogs.Instance.ActionSheet(actionSheetConfig);
        }

        /// <summary>
        /// Last step of the chain. It sends the draft, copies the chosen body part onto the
        /// returned exercise, adds it to exercises, rebuilds the groups and starts the new
        /// exercise. A failure at any step shows the connection alert.
        /// </summary>
        async void FinalCreateExercise()
        {
            try
            {
                var newExercise = await SolmeVelRestClient.Instance.CreateNewExercise(newAddUserExercise);
                newExercise.BodyPartId = newAddUserExercise.BodyPartId;
                exercises.Add(newExercise);


                await UpdateExerciseList();
                await RunExercise(newExercise);
            }
            catch (Exception)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError, null);
            }
        }

        /// <summary>
        /// Asks whether left and right sides train separately and stores the answer in IsUnilateral
        /// before asking reps or seconds.
        /// </summary>
        async void CreateExercise()
        {
            var sidesConfirm = new ConfirmConfig()
            {
                Title = "Left/right side separately?",
                Message = "Train your left and right sides separately, or both sides together?",
                OkText = "Left/right separately",
                CancelText = "Both sides together",
                OnAction = async (ok) =>
                {

                    newAddUserExercise.IsUnilateral = ok;
                    AskForTimeBasedExercise();
                }
            };
            // Like the bodyweight step, this waits 100 ms before opening the confirm dialog from
            // the action sheet's callback.
            await Task.Delay(100);
            UserDialogs.Instance.Confirm(sidesConfirm);
            return;
        }

        async void AskForTimeBasedExercise()
        {
            var timeBasedConfirm = new ConfirmConfig()
            {
                Message = "Should this exercise progress in reps or seconds?",
                OkText = "Seconds",
                CancelText = AppResources.Reps,
            };

            // Awaits the answer, unlike the earlier callback-based steps, so the draft is final
            // before FinalCreateExercise runs.
            var boolresult = await UserDialogs.Instance.ConfirmAsync(timeBasedConfirm);

            if (boolresult)
            {
                // Choosing seconds also forces IsBodyweight to true, overriding the earlier
                // bodyweight answer.
                newAddUserExercise.IsTimeBased = true;
                newAddUserExercise.IsBodyweight = true;
            }
            else
            {
                newAddUserExercise.IsTimeBased = false;
            }

            FinalCreateExercise();

        }


        /// <summary>
        /// Regroups exerciseItems by a case-insensitive substring match on Label. An empty text
        /// matches every item because every string contains "". The layout mirrors
        /// UpdateExerciseList, but every section here is passed true.
        /// </summary>
        void Handle_SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            var exos = exerciseItems.Where(x => x.Label.ToLowerInvariant().Contains(e.NewTextValue.ToLowerInvariant())).ToList();
            ExeList.Clear();

            if (CurrentLog.Instance.SwapContext != null)
            {
                var currentContext = CurrentLog.Instance.SwapContext;
                if (currentContext.SourceBodyPartId != null)
                {
                    var matchingExos = exos.Where(x => x.BodyPartId == currentContext.SourceBodyPartId).ToList();
                    var otherExos = exos.Where(x => x.BodyPartId != currentContext.SourceBodyPartId).ToList();

                    var sourceBodyPart = new BodyPartModel()
                    {
                        Label = AppThemeConstants.GetBodyPartName(currentContext.SourceBodyPartId) + " exercises"
                    };
                    foreach (var exo in matchingExos)
                    {
                        sourceBodyPart.Exercices.Add(exo);
                    }
                    var sourceSection = new BodyPartSection(sourceBodyPart, true);
                    ExeList.Add(sourceSection);

                    var otherBodyPart = new BodyPartModel()
                    {
                        Label = "Other exercises"
                    };
                    foreach (var exo in otherExos.OrderBy(x => x.BodyPartId))
                    {
                        otherBodyPart.Exercices.Add(exo);
                    }
                    var otherSection = new BodyPartSection(otherBodyPart, true);
                    ExeList.Add(otherSection);

                    // The list source is reassigned on the main thread after the collection has
                    // been rebuilt.
                    Device.BeginInvokeOnMainThread(()=> { ExpandableList.ItemsSource = ExeList; });
                }
            }

            if (ExeList.Count == 0)
            {
                var byGroupedExos = exos.GroupBy(x => x.BodyPartId).ToList();
                foreach (var exoGroup in byGroupedExos)
                {
                    var body = new BodyPartModel()
                    {
                        Label = AppThemeConstants.GetBodyPartName(exoGroup.Key)
                    };

                    foreach (var exo in exoGroup)
                    {
                        body.Exercices.Add(exo);
                    }

                    var se = new BodyPartSection(body, true);
                    ExeList.Add(se);
                }
                Device.BeginInvokeOnMainThread(() => { ExpandableList.ItemsSource = ExeList; });
            }

            // The cancel button is visible only while there is search text.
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
            // Clearing the text raises the text-changed handler when the text was not already
            // empty, which restores the unfiltered groups and hides the cancel button.
            SearchEntry.Text = "";
        }
    }
}

/*
 * Drives a page that lists the user's own workouts and programs (groups of workouts) and the flows
 * that create, rename, edit, delete and start them. Each time the page shows, OnBeforeShow fetches
 * both lists from the REST client into the cached workouts and workoutGroups fields.
 * UpdateWorkoutList then copies them into the two observable collections bound to the list views.
 * Selecting or editing an item hands the chosen model to another page by writing it into
 * CurrentLog before that page is pushed, so CurrentLog must be set first. New workouts and
 * programs start with Id -1 and go through chains of prompts whose callbacks either call the next
 * step or call themselves again on bad input.
 */
using SolmeVel.Constants;
using Acr.UserDialogs;
using Xamarin.Forms;
using System.Threading.Tasks;
using System;
using SolmeVel.Helpers;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using SolmeVel.Screens.Subscription;
using SolmeVel.Message;
using SolmeVel.Views;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using SolmeVel.Dependencies;
using SolmeVelWebApiSharedModel;
using SolmeVel.Layout;
using SolmeVel.Resx;

namespace SolmeVel.Screens.Workouts
{
    public partial class ChooseYourCustomWorkoutPage : SolmeVelPage
    {
        /// <summary>
        /// Full list from the server, system workouts included. UpdateWorkoutList filters it for
        /// display, and the delete flow removes entries from it so a later rebuild no longer shows
        /// them.
        /// </summary>
        List<WorkoutTemplateModel> workouts;
        /// <summary>
        /// Programs as last fetched. The same objects are added to workoutOrderItems, so removing a
        /// workout from a program in WorkoutIsInProgram also changes what the programs list holds.
        /// </summary>
        List<WorkoutTemplateGroupModel> workoutGroups;
        /// <summary>
        /// Set each time a new program is named while other programs exist; every such time a fresh
        /// instance replaces the previous one.
        /// </summary>
        ProgramListPopup popup;

        /// <summary>
        /// Bound to WorkoutListView, but UpdateWorkoutList swaps in a new instance and rebinds, so
        /// code holding an older reference stops seeing changes.
        /// </summary>
        public ObservableCollection<WorkoutTemplateModel> workoutItems = new ObservableCollection<WorkoutTemplateModel>();
        /// <summary>
        /// Unlike workoutItems, this instance is cleared and refilled in place, and the same
        /// instance is stored in CurrentLog.
        /// </summary>
        public ObservableCollection<WorkoutTemplateGroupModel> workoutOrderItems = new ObservableCollection<WorkoutTemplateGroupModel>();

        public ChooseYourCustomWorkoutPage()
        {
            InitializeComponent();

            WorkoutListView.ItemsSource = workoutItems;
            ProgramListView.ItemsSource = workoutOrderItems;
            // Both lists share one tap handler, which tells workouts and programs apart by the
            // tapped item's type.
            WorkoutListView.ItemTapped += WorkoutListView_ItemTapped;
            ProgramListView.ItemTapped += WorkoutListView_ItemTapped;

            workoutButton.Clicked += WorkoutsButton_Clicked;
            programButton.Clicked += ProgramButton_Clicked;
            UploadButton.Clicked += UploadButton_Clicked;

            // Seeds these list preferences with "0" only when they are absent, so a value stored
            // earlier is kept across page creations.
            if (LocalDBManager.Instance.GetDBSetting("WorkoutTypeList") == null)
            {
                LocalDBManager.Instance.SetDBSetting("WorkoutTypeList", "0");
            }

            if (LocalDBManager.Instance.GetDBSetting("WorkoutTypeListDayPerWeek") == null)
            {
                LocalDBManager.Instance.SetDBSetting("WorkoutTypeListDayPerWeek", "0");
            }

            if (LocalDBManager.Instance.GetDBSetting("WorkoutOrderList") == null)
            {
                LocalDBManager.Instance.SetDBSetting("WorkoutOrderList", "0");
            }

            // Called once now so the texts are set before the first show; the subscription below
            // keeps them current when the language changes.
            RefreshLocalized();
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) => {
                RefreshLocalized();
            });
            // A workout changed or deleted elsewhere (sent where it was saved) shows here at once.
            MessagingCenter.Subscribe<UpdatedWorkoutMessage>(this, "UpdatedWorkoutMessage", (obj) => OnBeforeShow());
        }

        void RefreshLocalized()
        {
            Title = Resx.AppResources.ChooseWorkout;
            LblMyWorkouts.Text = Resx.AppResources.MyWorkouts;
            LblMyPrograms.Text = Resx.AppResources.MyPrograms;
        }

        /// <summary>
        /// Runs before each display and on the update message. It is async void, so callers do not
        /// wait for the load, and any exception inside the try block ends in the same connection
        /// alert.
        /// </summary>
        public async override void OnBeforeShow()
        {
            base.OnBeforeShow();
            DependencyService.Get<IFirebase>().SetScreenName("choose_custom_workout");

            try
            {
                // Equipment defaults: only missing keys are written, so existing choices stay.
                // "Equipment" starts as "false" and each named kind starts as "true".
                if (LocalDBManager.Instance.GetDBSetting("Equipment") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("Equipment", "false");
                }

                if (LocalDBManager.Instance.GetDBSetting("ChinUp") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("ChinUp", "true");
                }

                if (LocalDBManager.Instance.GetDBSetting("Dumbbell") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("Dumbbell", "true");
                }

                if (LocalDBManager.Instance.GetDBSetting("Plate") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("Plate", "true");
                }

                if (LocalDBManager.Instance.GetDBSetting("Pully") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("Pully", "true");
                }


                // The two requests run one after the other. If either throws, neither cached field
                // is assigned, and the lists keep what they showed before.
                var result = await SolmeVelRestClient.Instance.GetCustomWorkoutsForUser();
                var workoutOrderResult = await SolmeVelRestClient.Instance.GetUserWorkoutGroup();
                workouts = result.Workouts;
                workoutGroups = workoutOrderResult.WorkoutOrders;
                await UpdateWorkoutList();                
            }
            catch (Exception e)
            {
                await UserDialogs.Instance.AlertAsync(Resx.AppResources.PleaseCheckInternetConnection, Resx.AppResources.ConnectionError, null, null);
            }
        }


        /// <summary>
        /// Rebuilds both lists from the cached fields. It does nothing while workouts is still
        /// null, which stays the case until a fetch succeeds.
        /// </summary>
        private async Task UpdateWorkoutList()
        {

            if (workouts == null)
            {
                return;
            }

            workoutItems.Clear();
            this.workoutOrderItems.Clear();

            // System workouts are left out, so only the user's own appear. For example, three
            // workouts with one marked IsSystemExercise give two rows.
            var orderedTemplate = workouts.Where(e => !e.IsSystemExercise);
            var workoutSortedItems = new ObservableCollection<WorkoutTemplateModel>();
            foreach (var workout in orderedTemplate.ToList())
            {
                workoutSortedItems.Add(workout);
            }
            // The filtered set goes into a new collection that replaces both the field and the
            // list's source; the old, cleared collection is no longer used.
            workoutItems = workoutSortedItems;
            WorkoutListView.ItemsSource = workoutItems;

            // Programs are appended to the existing bound collection, and that collection is
            // shared through CurrentLog.
            foreach (var workoutOrder in workoutGroups)
            {
                this.workoutOrderItems.Add(workoutOrder);

            }
            CurrentLog.Instance.workoutOrderItems = workoutOrderItems;
        }

        /// <summary>
        /// Closes a row's action menu. The sender must be a Button whose parent StackLayout has at
        /// least five children: the first four are the actions and the fifth is the button that
        /// opens them. Any other layout throws on the cast or the index.
        /// </summary>
        void OnCancelClicked(object sender, EventArgs e)
        {
            var grid = (StackLayout)((Button)sender).Parent;

            grid.Children[0].IsVisible = false;
            grid.Children[1].IsVisible = false;
            grid.Children[2].IsVisible = false;
            grid.Children[3].IsVisible = false;
            grid.Children[4].IsVisible = true;
        }

        /// <summary>
        /// Opposite of OnCancelClicked on the same five-child layout: it shows the four actions and
        /// hides the opener.
        /// </summary>
        void OnContextMenuClicked(object sender, EventArgs e)
        {
            var grid = (StackLayout)((Button)sender).Parent;

            grid.Children[0].IsVisible = true;
            grid.Children[1].IsVisible = true;
            grid.Children[2].IsVisible = true;
            grid.Children[3].IsVisible = true;
            grid.Children[4].IsVisible = false;
        }


        /// <summary>
        /// The button's CommandParameter selects the editor. A workout goes to the exercise editor;
        /// anything else is cast to a program and goes to the program editor, so a parameter of any
        /// other type throws. The model is placed in CurrentLog before the push.
        /// </summary>
        public async void OnEdit(object sender, EventArgs e)
        {
            Button b = (Button)sender;

            if (b.CommandParameter is WorkoutTemplateModel)
            {
                var model = (WorkoutTemplateModel)b.CommandParameter;
                CurrentLog.Instance.CurrentWorkoutTemplate = model;
                await PagesFactory.PushAsync<AddExercisesToWorkoutPage>();
            } else
            {
                var model = (WorkoutTemplateGroupModel)b.CommandParameter;
                CurrentLog.Instance.CurrentWorkoutTemplateGroup = model;
                await PagesFactory.PushAsync<AddWorkoutToWorkoutOrderPage>();
            }

            
        }

        /// <summary>
        /// Asks for a new name, with the current one in the title. On OK the entered text, empty or
        /// not, goes to the matching rename action; on cancel nothing changes.
        /// </summary>
        public void OnRename(object sender, EventArgs e)
        {
            Button b = (Button)sender;

            if (b.CommandParameter is WorkoutTemplateModel)
            {
                var model = (WorkoutTemplateModel)b.CommandParameter;

                var config = new PromptConfig
                {
                    InputType = InputType.Default,
                    IsCancellable = true,
                    Title = string.Format("{0} \"{1}\"", Resx.AppResources.Rename.FirstCharToUpper(), model.Label),
                    Placeholder = Resx.AppResources.EnterNewName,
                    OkText = Resx.AppResources.Rename.FirstCharToUpper(),

                    OnAction = (response) =>
                    {
                        if (response.Ok)
                        {
                            RenameWorkoutTemplateAction(model, response.Text);
                        }
                    }
                };

                UserDialogs.Instance.Prompt(config);
            } else
            {
                var model = (WorkoutTemplateGroupModel)b.CommandParameter;

                var config = new PromptConfig
                {
                    InputType = InputType.Default,
                    IsCancellable = true,
                    Title = string.Format("{0} \"{1}\"", Resx.AppResources.Rename.FirstCharToUpper(), model.Label),
                    Placeholder = Resx.AppResources.EnterNewName,
                    OkText = Resx.AppResources.Rename.FirstCharToUpper(),

                    OnAction = (response) =>
                    {
                        if (response.Ok)
                        {
                            RenameWorkoutTemplateGroupAction(model, response.Text);
                        }
                    }
                };

                UserDialogs.Instance.Prompt(config);
            }
        }

        /// <summary>
        /// The model must be in workoutOrderItems, and its index is taken before the awaited call.
        /// The label is set on the model first, so it stays changed locally even when the server
        /// answers false, but the row is refreshed only on success.
        /// </summary>
        async void RenameWorkoutTemplateGroupAction(WorkoutTemplateGroupModel model, string newLabel)
        {
            int itemIndex = workoutOrderItems.IndexOf(model);

            model.Label = newLabel;
            var response = await SolmeVelRestClient.Instance.RenameWorkoutTemplateGroup(model);

            if (response.Result)
            {
                // Removing and reinserting at the same index raises collection change events,
                // which makes the list view redraw the row with the new label.
                workoutOrderItems.RemoveAt(itemIndex);
                workoutOrderItems.Insert(itemIndex, model);

                CurrentLog.Instance.workoutOrderItems = workoutOrderItems;
                ProgramListView.ItemsSource = workoutOrderItems;
            }

        }

        /// <summary>
        /// Same steps as the program rename, applied to workoutItems and WorkoutListView.
        /// </summary>
        async void RenameWorkoutTemplateAction(WorkoutTemplateModel model, string newLabel)
        {
            int itemIndex = workoutItems.IndexOf(model);

            model.Label = newLabel;
            var response = await SolmeVelRestClient.Instance.RenameWorkoutTemplate(model);

            if (response.Result)
            {
                workoutItems.RemoveAt(itemIndex);
                workoutItems.Insert(itemIndex, model);
                WorkoutListView.ItemsSource = workoutItems;
            }

        }
        /// <summary>
        /// For a workout, stores it as the one whose settings are edited and closes the row menu.
        /// The settings page is pushed for either kind of item, without waiting for it.
        /// </summary>
        public void OnReset(object sender, EventArgs e)
        {
            Button b = (Button)sender;

            if (b.CommandParameter is WorkoutTemplateModel)
            {
                var model = (WorkoutTemplateModel)b.CommandParameter;
                CurrentLog.Instance.WorkoutTemplateSettings = model;
                OnCancelClicked(sender, e);
            } 

            PagesFactory.PushAsync<WorkoutSettingsPage>();
        }

        /// <summary>
        /// Confirms before deleting. On OK a workout's row menu is closed and then the workout is
        /// deleted; a program is deleted without closing the menu.
        /// </summary>
        public void OnDelete(object sender, EventArgs e)
        {
            Button b = (Button)sender;

            if (b.CommandParameter is WorkoutTemplateModel)
            {
                var model = (WorkoutTemplateModel)b.CommandParameter;

                var config = new ConfirmConfig
                {
                    Title = Resx.AppResources.DeleteWorkout,
                    Message = string.Format("{0} \"{1}\"?", Resx.AppResources.PermanentlyDelete, model.Label),
                    OkText = Resx.AppResources.Delete,
                    CancelText = Resx.AppResources.Cancel
                };

                config.OnAction = (obj) =>
                {
                    if (obj)
                    {
                        OnCancelClicked(sender, e);
                        DeleteWorkoutTemplateAction(model);
                    }
                };

                UserDialogs.Instance.Confirm(config);
            } else
            {
                var model = (WorkoutTemplateGroupModel)b.CommandParameter;

                var config = new ConfirmConfig
                {
                    Title = Resx.AppResources.DeleteWorkout,
                    Message = string.Format("{0} \"{1}\"?", Resx.AppResources.PermanentlyDelete, model.Label),
                    OkText = Resx.AppResources.Delete,
                    CancelText = Resx.AppResources.Cancel
                };

                config.OnAction = (obj) =>
                {
                    if (obj)
                    {
                        DeleteWorkoutTemplateGroupAction(model);
                    }
                };

                UserDialogs.Instance.Confirm(config);
            }
        }

        /// <summary>
        /// If the program being deleted is the one in CurrentLog, the current workout state is
        /// saved through SaveWorkout and cleared first. Any exception there, including a
        /// NullReferenceException when no program is current, is swallowed so the deletion still
        /// goes ahead.
        /// </summary>
        async void DeleteWorkoutTemplateGroupAction(WorkoutTemplateGroupModel model)
        {
            int itemIndex = workoutOrderItems.IndexOf(model);

            try
            {
                if (CurrentLog.Instance.CurrentWorkoutTemplateGroup.Id == model.Id)
                {
                    await SolmeVelRestClient.Instance.SaveWorkout(108);
                    CurrentLog.Instance.CurrentWorkoutTemplate = null;
                    CurrentLog.Instance.WorkoutTemplateCurrentExercise = null;
                    CurrentLog.Instance.WorkoutStarted = false;
                }
            }
            catch (Exception e)
            {

            }
            // Only a successful server delete removes the row. Afterwards, if the deleted program
            // is still the current one, navigation pops to the root page; the null-conditional
            // covers the case where CurrentLog holds no program.
            var response = await SolmeVelRestClient.Instance.DeleteWorkoutTemplateGroupModel(model);
            if (response.Result)
            {
                workoutOrderItems.RemoveAt(itemIndex);

                if (CurrentLog.Instance.CurrentWorkoutTemplateGroup?.Id == model.Id)
                {
                    await PagesFactory.PopToRootAsync();
                }
            }
        }

        /// <summary>
        /// Order matters: the workout is first taken out of every program that uses it, then
        /// deleted on the server. Only on success is it removed from the cache and from its row,
        /// and UpdateWorkoutList then rebuilds the lists whatever the answer was. Exceptions go to
        /// App Center Crashes with the stack trace under the key "Delete_Worokout".
        /// </summary>
        async void DeleteWorkoutTemplateAction(WorkoutTemplateModel model)
        {
            try
            {
                int itemIndex = workoutItems.IndexOf(model);
                await WorkoutIsInProgram(model);

                var response = await SolmeVelRestClient.Instance.DeleteWorkoutTemplateModel(model);
                if (response.Result)
                {
                    var workout = workouts.Where(x => x.Id == model.Id).FirstOrDefault();

                    if (workout != null)
                    {
                        workouts.Remove(workout);
                    }
                    workoutItems.RemoveAt(itemIndex);
                }

                UpdateWorkoutList();
            } catch (Exception e)
            {
                var exceptionDic = new Dictionary<string, string>();
                exceptionDic.Add("Delete_Worokout", e.StackTrace != null ? e.StackTrace : String.Empty);

                Crashes.TrackError(e, exceptionDic);
            }
        }

        /// <summary>
        /// Walks every cached program. For each one holding a workout with the same Id, it removes
        /// the workout from that program's list and saves the program by sending a model with only
        /// its Id and remaining workouts. For example, a workout with Id 7 in two programs causes
        /// two saves. An exception stops the walk and is swallowed, so later programs stay
        /// unchanged and the caller still goes on to delete.
        /// </summary>
        async Task WorkoutIsInProgram(WorkoutTemplateModel model)
        {
            try
            {
                foreach (WorkoutTemplateGroupModel item in this.workoutGroups)
                {
                    var workout = item.WorkoutTemplates.Where(x => x.Id == model.Id).FirstOrDefault();

                    if (workout != null)
                    {
                        item.WorkoutTemplates.Remove(workout);
                        var workoutGroupModel = new WorkoutTemplateGroupModel()
                        {
                            Id = item.Id,
                            WorkoutTemplates = item.WorkoutTemplates
                        };
                        await SolmeVelRestClient.Instance.CreateNewWorkoutTemplateOrder(workoutGroupModel);
                    }
                }
            }
            catch (Exception e) { }

        }

        /// <summary>
        /// Strips the context actions from cells of system workouts. It assumes the cell's binding
        /// context is a WorkoutTemplateModel and leaves cells without a binding context alone.
        /// </summary>
        void OnBindingContextChanged(Object sender, EventArgs e)
        {
            base.OnBindingContextChanged();

            if (((Cell)sender).BindingContext == null)
                return;

            if (((WorkoutTemplateModel)((Cell)sender).BindingContext).IsSystemExercise)
            {
                ((Cell)sender).ContextActions.Clear();
            }
        }

        /// <summary>
        /// Without App.IsV1UserTrial set, every tap leads to the subscription page. Otherwise,
        /// items with Id -1, the Id that new unsaved items get, are ignored.
        /// </summary>
        async void WorkoutListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (App.IsV1UserTrial)
            {
                if (e.Item is WorkoutTemplateModel && (e.Item as WorkoutTemplateModel).Id != -1)
                {
                    // A workout with no exercises is not started, because the first exercise is
                    // needed below; the alert is not awaited.
                    if ((e.Item as WorkoutTemplateModel).Exercises.Count == 0)
                    {
                        UserDialogs.Instance.AlertAsync("No exercise exist in " + (e.Item as WorkoutTemplateModel).Label + " workout.", "Error!", "OK");
                    }
                    else
                    {
                        // Sets the workout, its first exercise and the started flag in CurrentLog
                        // before pushing the exercise page.
                        CurrentLog.Instance.CurrentWorkoutTemplate = (e.Item as WorkoutTemplateModel);
                        CurrentLog.Instance.WorkoutTemplateCurrentExercise = (e.Item as WorkoutTemplateModel).Exercises.First();
                        CurrentLog.Instance.WorkoutStarted = true;

                        await PagesFactory.PushAsync<CyravioChooseYourWorkoutExercisePage>();                    

                    }
                }

                

                // Tapping a program stores it in CurrentLog and opens the page for choosing a
                // workout inside it.
                if (e.Item is WorkoutTemplateGroupModel && (e.Item as WorkoutTemplateGroupModel).Id != -1)
                {

                    CurrentLog.Instance.CurrentWorkoutTemplateGroup = (e.Item as WorkoutTemplateGroupModel);

                    await PagesFactory.PushAsync<ChooseYourWorkoutTemplateInGroup>();
                }                
            }
            else
            {
                await PagesFactory.PushAsync<SubscriptionPage>();
            }
        }

        /// <summary>
        /// Both prompts only gather a name. The callbacks AddWorkoutOrderAction and
        /// AddWorkoutAction receive the result even when it was cancelled, and each checks Ok
        /// itself.
        /// </summary>
        void AddMyOwnWorkoutTemplateOrder()
        {
            var config = new PromptConfig
            {
                InputType = InputType.Default,
                IsCancellable = true,
                Title = AppResources.CreateNewProgram,
                Placeholder = AppResources.EnterProgramName,
                OkText = AppResources.Create,
                OnAction = AddWorkoutOrderAction
            };

            UserDialogs.Instance.Prompt(config);
        }

        void AddMyOwnWorkout()
        {

            var config = new PromptConfig
            {
                InputType = InputType.Default,
                IsCancellable = true,
                Title = AppResources.CreateNewWorkout,
                Placeholder = AppResources.EnterWorkoutName,
                OkText = AppResources.Create,
                OnAction = AddWorkoutAction
            };

            UserDialogs.Instance.Prompt(config);

        }

        /// <summary>
        /// Starts a new unsaved program (Id -1) named programName. With programid -1 it goes
        /// straight to the program editor; otherwise it first asks how many workouts must be done
        /// before moving on to program programid.
        /// </summary>
        public async void TakeOrderLevel(int programid, string programName)
        {
            var newWorkoutOrder = new WorkoutTemplateGroupModel() { Label = programName, Id = -1 };
            if (programid == -1)
            {
                try
                {
                    CurrentLog.Instance.CurrentWorkoutTemplateGroup = newWorkoutOrder;
                    await PagesFactory.PushAsync<AddWorkoutToWorkoutOrderPage>();
                }
                catch (Exception e)
                {
                }


            }
            else
            {
                var config = new PromptConfig
                {
                    InputType = InputType.Number,
                    IsCancellable = true,
                    Title = "",
                    Message = "How many workouts before switching to that program automatically?",
                    Placeholder = "Enter level here",
                    OkText = Resx.AppResources.Ok,
                    MaxLength = 3,
                    OnTextChanged = ExerciseRepsPopup_OnTextChanged,
                    OnAction = async (countResponse) =>
                    {
                        if (countResponse.Ok)
                        {
                            // Empty input or a value under 1 reopens the prompt through a new
                            // call, which builds a new model; a cancel ends the flow. For example,
                            // "0" asks again, while "3" sets NextProgramId to programid and
                            // RequiredWorkoutToLevelUp to 3.
                            if (string.IsNullOrWhiteSpace(countResponse.Value) || Convert.ToDecimal(countResponse.Value, System.Globalization.CultureInfo.InvariantCulture) < 1)
                            {
                                TakeOrderLevel(programid, programName);
                                return;
                            }

                            int requiredLevelWorkout = Convert.ToInt32(countResponse.Value, System.Globalization.CultureInfo.InvariantCulture);
                            if (requiredLevelWorkout >= 0)
                            {
                                newWorkoutOrder.NextProgramId = programid;
                                newWorkoutOrder.RequiredWorkoutToLevelUp = requiredLevelWorkout;
                                CurrentLog.Instance.CurrentWorkoutTemplateGroup = newWorkoutOrder;
                                await PagesFactory.PushAsync<AddWorkoutToWorkoutOrderPage>();

                            }
                        }
                    }
                };

                UserDialogs.Instance.Prompt(config);
            }


        }

        /// <summary>
        /// On OK, if programs already exist, the user picks one in a popup that gets a copy of the
        /// list, the new name and a reference to this page. With no programs it calls
        /// TakeOrderLevel with -1, so no next program is set.
        /// </summary>
        async void AddWorkoutOrderAction(PromptResult response)
        {
            if (response.Ok)
            {
                if (workoutOrderItems.Count > 0)
                {
                    popup = new ProgramListPopup();
                    // The ObservableCollection constructor copies the items into a separate
                    // collection, so adding or removing items in the popup's list leaves this
                    // page's list as it is.
                    popup.workoutOrderItems = new ObservableCollection<WorkoutTemplateGroupModel>(workoutOrderItems);
                    popup._chooseYourCustomWorkout = this;
                    popup.ProgramName = response.Text;
                    popup.setDataSource();
                    PopupNavigation.Instance.PushAsync(popup);
                }
                else
                {
                    TakeOrderLevel(-1, response.Text);
                }
            }
        }

        /// <summary>
        /// First step of the custom-reps chain. The prompt cannot be cancelled, so it repeats until
        /// it gets an accepted value.
        /// </summary>
        void GetMinReps(WorkoutTemplateModel newWorkout)
        {
            var config = new PromptConfig
            {
                InputType = InputType.Number,
                IsCancellable = false,
                Title = "",
                Message = "Enter min reps",
                Placeholder = "Enter reps here",
                OkText = Resx.AppResources.Ok,
                OnTextChanged = ExerciseRepsPopup_OnTextChanged,
                OnAction = async (repsResponse) =>
                {
                    // Empty input or a value under 1 reopens the prompt silently. A whole number
                    // under 5 or over 30 shows the matching warning and then reopens it. For
                    // example, 4 warns and asks again, while 12 is stored as RepsMinValue and the
                    // chain moves on to GetMaxReps.
                    if (string.IsNullOrWhiteSpace(repsResponse.Value) || Convert.ToDecimal(repsResponse.Value, System.Globalization.CultureInfo.InvariantCulture) < 1)
                    {
                        GetMinReps(newWorkout);
                        return;
                    }

                    var minimum = Convert.ToInt32(repsResponse.Value, System.Globalization.CultureInfo.InvariantCulture);

                    if (minimum < 5)
                    {
                        await UserDialogs.Instance.AlertAsync(Resx.AppResources.SetsOfLessThan5RepsAreVeryHeavyAndDoNotBuildMuscleFasterForYourSafetyMinimumRepsIs5, Resx.AppResources.LessThan5Reps, null, null);
                        GetMinReps(newWorkout);
                        return;
                    }
                    else if (minimum > 30)
                    {
                        await UserDialogs.Instance.AlertAsync(Resx.AppResources.SetsOfMoreThan30RepsAreRatherpainfulTakeALongTime, Resx.AppResources.MoreThan30Reps, null, null);
                        GetMinReps(newWorkout);
                        return;
                    }

                    newWorkout.WorkoutSettingsModel.RepsMinValue = minimum;

                    GetMaxReps(newWorkout);
                }
            };

            UserDialogs.Instance.Prompt(config);
        }

        /// <summary>
        /// Second step of the chain. Besides the 5 to 30 range, the maximum must be strictly above
        /// the stored minimum.
        /// </summary>
        void GetMaxReps(WorkoutTemplateModel newWorkout)
        {
            var config = new PromptConfig
            {
                InputType = InputType.Number,
                IsCancellable = false,
                Title = "",
                Message = "Enter max reps",
                Placeholder = "Enter reps here",
                OkText = Resx.AppResources.Ok,
                OnTextChanged = ExerciseRepsPopup_OnTextChanged,
                OnAction = async (repsResponse) =>
                {
                    if (string.IsNullOrWhiteSpace(repsResponse.Value) || Convert.ToDecimal(repsResponse.Value, System.Globalization.CultureInfo.InvariantCulture) < 1)
                    {
                        GetMaxReps(newWorkout);
                        return;
                    }

                    var maximum = Convert.ToInt32(repsResponse.Value, System.Globalization.CultureInfo.InvariantCulture);

                    if (maximum < 5)
                    {
                        await UserDialogs.Instance.AlertAsync(Resx.AppResources.SetsOfLessThan5RepsAreVeryHeavyAndDoNotBuildMuscleFasterForYourSafetyMinimumRepsIs5, Resx.AppResources.LessThan5Reps, null, null);

                        GetMaxReps(newWorkout);
                        return;
                    }
                    else if (maximum > 30)
                    {
                        await UserDialogs.Instance.AlertAsync(Resx.AppResources.SetsOfMoreThan30RepsAreRatherpainfulTakeALongTime, Resx.AppResources.MoreThan30Reps, null, null);
                        GetMaxReps(newWorkout);
                        return;
                    }
                    else if (newWorkout.WorkoutSettingsModel.RepsMinValue >= maximum)
                    {
                        await UserDialogs.Instance.AlertAsync("Max reps is not greater then min reps", null, null, null);
                        GetMaxReps(newWorkout);
                        return;
                    }

                    // Only after both values pass is the workout marked as using custom reps and
                    // handed to the exercise editor, with no current exercise and not started.
                    newWorkout.WorkoutSettingsModel.RepsMaxValue = maximum;
                    newWorkout.WorkoutSettingsModel.IsCustomReps = true;

                    CurrentLog.Instance.CurrentWorkoutTemplate = newWorkout;
                    CurrentLog.Instance.WorkoutTemplateCurrentExercise = null;
                    CurrentLog.Instance.WorkoutStarted = false;

                    await PagesFactory.PushAsync<AddExercisesToWorkoutPage>();

                }
            };

            UserDialogs.Instance.Prompt(config);
        }

        /// <summary>
        /// Hides the add menu, so it is closed the next time the page shows.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.ActionStack.IsVisible = false;
        }

        /// <summary>
        /// Creates an unsaved workout with Id -1 from the entered name, then asks whether to set
        /// custom reps. Choosing custom reps gives it a fresh settings model and hands over to
        /// GetMinReps, whose chain opens the exercise editor itself. Otherwise the editor opens
        /// now, with no settings model assigned here.
        /// </summary>
        async void AddWorkoutAction(PromptResult response)
        {
            if (response.Ok)
            {
                try
                {

                    var newWorkout = new WorkoutTemplateModel() { Label = response.Text, Id = -1 };

                    var confirmConfig = new ConfirmConfig
                    {
                        Message = "Use custom reps?",
                        OkText = "Custom reps",
                        CancelText = AppResources.Cancel,
                    };

                    var confirm = await UserDialogs.Instance.ConfirmAsync(confirmConfig);
                    if (confirm == true)
                    {

                        newWorkout.WorkoutSettingsModel = new WorkoutTemplateSettingsModel();
                        GetMinReps(newWorkout);
                        return;

                    }
                    else
                    {
                        CurrentLog.Instance.CurrentWorkoutTemplate = newWorkout;
                        CurrentLog.Instance.WorkoutTemplateCurrentExercise = null;
                        CurrentLog.Instance.WorkoutStarted = false;

                        await PagesFactory.PushAsync<AddExercisesToWorkoutPage>();
                    }
                }
                catch (Exception e)
                {
                    // Any exception in this flow, not only a network one, shows the connection
                    // alert.
                    await UserDialogs.Instance.AlertAsync(Resx.AppResources.PleaseCheckInternetConnection, Resx.AppResources.ConnectionError, null, null);
                }
            }
        }

        /// <summary>
        /// Each add-menu button hides the menu before starting its flow.
        /// </summary>
        async void WorkoutsButton_Clicked(object sender, EventArgs e)
        {
            this.ActionStack.IsVisible = false;
            AddMyOwnWorkout();
        }

        async void ProgramButton_Clicked(object sender, EventArgs e)
        {
            this.ActionStack.IsVisible = false;
            AddMyOwnWorkoutTemplateOrder();
        }

        async void UploadButton_Clicked(object sender, EventArgs e)
        {
            this.ActionStack.IsVisible = false;
            // Hands a fixed web address to the platform to open outside the app.
            Device.OpenUri(new Uri("https://my.example"));
        }


        /// <summary>
        /// Returns true when the user may continue: within 14 days of the stored creation time,
        /// when the server reports a V1 user, or with an active subscription, checked in that
        /// order. The server is asked before the 14-day test, so the call is made even when that
        /// first check would pass.
        /// </summary>
        public async Task<bool> CanGoFurther()
        {
            // When no creation time is stored, the current UTC time is saved as ticks and sent to
            // the server; the value read back is compared with the current UTC time. For example,
            // a time stored 10 days ago gives 10 < 14 and true, while one from 20 days ago falls
            // through to the other checks.
            if (String.IsNullOrEmpty(LocalDBManager.Instance.GetDBSetting("creation_date").Value))
            {
                var localTime = DateTime.Now.ToUniversalTime();                
                LocalDBManager.Instance.SetDBSetting("creation_date", localTime.Ticks.ToString());
                SolmeVelRestClient.Instance.SetUserCreationDate(localTime);
            }

            var result = await SolmeVelRestClient.Instance.IsV1User();
            var creationDate = new DateTime(Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("creation_date").Value));

            if ((DateTime.Now.ToUniversalTime() - creationDate).TotalDays < 14.0)
            {
                return true;
            }

            if (result.Result)
            {
                return true;
            }

            if (DependencyService.Get<ISolmeVelSubcription>().IsActiveSubscriptions())
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Toggles the add menu; its buttons and OnDisappearing hide it again.
        /// </summary>
        void NewTapped(object sender, EventArgs e)
        {
            this.ActionStack.IsVisible = !this.ActionStack.IsVisible;
        }
    }
}

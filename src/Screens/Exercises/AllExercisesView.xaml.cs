/*
 * Shows the user's exercises as expandable body-part sections, with search, a per-row menu, and a
 * chain of dialogs for creating a new exercise. OnAppearing fetches the list from the server and
 * stores it in `exercises`. UpdateExerciseList then rebuilds `ExeList` from it, and the search
 * handler rebuilds it from `exerciseItems`. When `CurrentLog.Instance.SwapContext` names a source
 * body part, both rebuilds show that part first and everything else in one "Other exercises"
 * section. Creating an exercise fills the shared `newAddUserExercise` across prompts in a fixed
 * order: name, bodyweight, difficulty popup, body part, sides, then reps or seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Diagnostics;
using SolmeVel.Cells;
using Acr.UserDialogs;
using SolmeVelWebApiSharedModel;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using SolmeVel.Resx;
using System.ComponentModel;
using SolmeVel.Layout;
using SolmeVel.Helpers;
using SolmeVel.Constants;

namespace SolmeVel.Screens.Exercises
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class AllExercisesView : ContentView
	{

		/// <summary>
		/// Sections bound to ExpandableList. Both UpdateExerciseList and Handle_SearchTextChanged
		/// clear and refill it.
		/// </summary>
		public ObservableRangeCollection<BodyPartSection> ExeList { get; set; } = new ObservableRangeCollection<BodyPartSection>();

		/// <summary>
		/// Server list in display order. Rename and create edit it in place and then call
		/// UpdateExerciseList.
		/// </summary>
		List<ExerciceModel> exercises;
		/// <summary>
		/// Flat copy of every exercise from the last UpdateExerciseList. Search filters this, so a
		/// search only sees exercises loaded before it.
		/// </summary>
		public ObservableCollection<ExerciceModel> exerciseItems = new ObservableCollection<ExerciceModel>();
		public ObservableCollection<ExerciceModel> exerciseItemsResult = new ObservableCollection<ExerciceModel>();
		AddUserExerciseModel newAddUserExercise;

		/// <summary>
		/// Builds the view and starts the first server load right away, so the list fills without
		/// waiting for the hosting page.
		/// </summary>
		public AllExercisesView ()
		{
			InitializeComponent ();

			BindingContext = this;

			ExpandableList.ItemTapped += ExerciseListView_ItemTapped;

			// Makes sure the ExerciseTypeList setting exists, defaulting it to "0". OnAppearing
			// repeats the same check.
			if(LocalDBManager.Instance.GetDBSetting("ExerciseTypeList") == null)
			{
				LocalDBManager.Instance.SetDBSetting("ExerciseTypeList", "0");
			}

			// Messaging subscriptions use `this` as subscriber. Language changes relabel the
			// search controls, and UpdateMeMessage reloads from the server.
			MessagingCenter.Subscribe<SolmeVel.Message.LanguageChangeMessage>(this, "LocalizeUpdated",
				(obj) =>
				{
					RefreshLocalized();
				});

			MessagingCenter.Subscribe<SolmeVel.Message.UpdateMeMessage>(this, "UpdateMeMessage", (obj) =>
			{
				OnAppearing();
			});

			RefreshLocalized();
			OnAppearing();
		}

		void RefreshLocalized()
		{
			BtnCancel.Text = AppResources.Cancel;
			SearchEntry.Placeholder = AppResources.SearchExercises;
		}

		/// <summary>
		/// Not a page lifecycle override. The constructor, UpdateMeMessage and the page holding the
		/// view (after an exercise was deleted) call it to reload the list from the server.
		/// </summary>
		internal async void OnAppearing()
		{
			if(LocalDBManager.Instance.GetDBSetting("ExerciseTypeList") ==  null)
			{
				LocalDBManager.Instance.SetDBSetting("ExerciseTypeList", "0"); 
			}

			try
			{
				// Clears the flag that OnAppearingViewUpdate checks, because a full reload makes a
				// pending body-part refresh unnecessary.
				CurrentLog.Instance.IsBodyPartUpdated = false;
                // Uses the stored email setting as the user key. A missing setting or a failed
                // request lands in the catch and shows the connection alert.
                var response = await SolmeVelRestClient.Instance.GetUserExercise(LocalDBManager.Instance.GetDBSetting("email").Value);

                exercises = response.Exercises;

				// Moves every exercise with BodyPartId 1 (the list named cardioList) behind all
				// the others, keeping relative order. For example, ids [1,3,1,4] become [3,4,1,1].
				List<ExerciceModel> cardioList = exercises.Where(ex => ex.BodyPartId == 1).ToList();
				List<ExerciceModel> mixedexercises = exercises.Where(x => x.BodyPartId != 1).ToList();

				if (cardioList.Count > 0)
				{
					mixedexercises.AddRange(cardioList);
				}
				exercises = mixedexercises;

				await UpdateExerciseList();

			}
			catch (Exception exc)
			{
				Debug.WriteLine($"Get user exercise error: {exc}");
				await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
			}
		}

		/// <summary>
		/// Rebuilds the sections from the cached `exercises` without a server call, and only when
		/// something set IsBodyPartUpdated. The flag is reset first, so one update triggers one
		/// rebuild.
		/// </summary>
		internal async void OnAppearingViewUpdate()
		{  
			if (CurrentLog.Instance.IsBodyPartUpdated)
			{
				CurrentLog.Instance.IsBodyPartUpdated = false;
				await UpdateExerciseList();
			}
		}

		/// <summary>
		/// Closes a row's menu. The row's StackLayout has six children, and the closed state shows
		/// only child 5.
		/// </summary>
		private void OnCancelClicked(object sender, EventArgs e)
		{
			StackLayout StackLay = (StackLayout)((Button)sender).Parent;
			StackLay.Children[0].IsVisible = false;
			StackLay.Children[1].IsVisible = false;
			StackLay.Children[2].IsVisible = false;
			StackLay.Children[3].IsVisible = false;
			StackLay.Children[4].IsVisible = false;
			StackLay.Children[5].IsVisible = true;
		}

		/// <summary>
		/// Opens a row's menu by showing children 0 and 3 always. Child 1 shows only for user-made
		/// exercises. Child 2 shows only for system exercises with a non-empty VideoUrl; otherwise
		/// it keeps its closed (hidden) state.
		/// </summary>
		private void OnContextMenuClicked(object sender, EventArgs e)
		{
			StackLayout StackLay = (StackLayout)((Button)sender).Parent;
			var exercise = (ExerciceModel)((Button)sender).CommandParameter;
			if (!exercise.IsSystemExercise)
			{
				StackLay.Children[0].IsVisible = true;
				StackLay.Children[1].IsVisible = true;
				StackLay.Children[2].IsVisible = false;
				StackLay.Children[3].IsVisible = true;
				StackLay.Children[4].IsVisible = false;
				StackLay.Children[5].IsVisible = false;
			}
			else
			{
				StackLay.Children[0].IsVisible = true;
				StackLay.Children[1].IsVisible = false;
				if (!String.IsNullOrEmpty(exercise.VideoUrl))
				{
					StackLay.Children[2].IsVisible = true;
				}
				StackLay.Children[3].IsVisible = true;
				StackLay.Children[4].IsVisible = false;
				StackLay.Children[5].IsVisible = false;
			}
		}

		/// <summary>
		/// Hands the row's exercise to the video page through CurrentLog, pushes that page, and
		/// then closes the menu.
		/// </summary>
		public async void OnVideo(object sender, EventArgs e)
		{
			CurrentLog.Instance.VideoExercise = (ExerciceModel)((Button)sender).CommandParameter;
			await PagesFactory.PushAsync<SolmeVel.Screens.Workouts.ExerciseVideoPage>(false);
			OnCancelClicked(sender, e);
		}

		/// <summary>
		/// Capitalises the first character while the user types in the name prompts. For example,
		/// "bench" becomes "Bench" and "a" becomes "A"; the rest of the text is unchanged. Null or
		/// empty input is left alone.
		/// </summary>
		internal static void Name_OnTextChanged(PromptTextChangedArgs obj)
		{
			if (!String.IsNullOrEmpty(obj.Value))
			{
				if (obj.Value.Length == 1)
				{
					obj.Value = char.ToUpper(obj.Value[0]).ToString();
				}
				if (obj.Value.Length > 1)
				{
					var newTItle = char.ToUpper(obj.Value[0]).ToString();
					obj.Value = newTItle + obj.Value.Substring(1);
				}
			}
		}

		/// <summary>
		/// Users without IsV1UserTrial always go to the subscription page. For the others, the item
		/// with Id -1 starts the create-exercise flow. Any other item either completes a pending
		/// swap or opens the single-exercise page.
		/// </summary>
		async void ExerciseListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (App.IsV1UserTrial)
			{
				if (((SolmeVelWebApiSharedModel.ExerciceModel)e.Item).Id != -1)
				{
					if (CurrentLog.Instance.SwapContext != null)
					{
						// Fills the pending swap with the tapped exercise's id, label and flags,
						// appends it to the app's swap list, and saves that list before
						// navigating.
						var newSwapContext = CurrentLog.Instance.SwapContext;
						newSwapContext.TargetExerciseId = ((ExerciceModel)e.Item).Id;
						var obj = (ExerciceModel)e.Item;
						newSwapContext.Label = obj.Label;
						newSwapContext.IsBodyweight = obj.IsBodyweight;
						newSwapContext.IsSystemExercise = obj.IsSystemExercise;
						newSwapContext.IsEasy = obj.IsEasy;
						newSwapContext.VideoUrl = obj.VideoUrl;
						((App)Xamarin.Forms.Application.Current).SwapExericesContexts.Swaps.Add(newSwapContext);
						((App)Xamarin.Forms.Application.Current).SwapExericesContexts.SaveContexts();

						Device.BeginInvokeOnMainThread(
						async () =>
						{
							await PagesFactory.PushAsync<SolmeVel.Screens.Workouts.CyravioChooseYourWorkoutExercisePage>(false);
							// SwapContext is cleared only after the push finishes, on the main
							// thread, so the swap stays pending until the next page is shown.
							CurrentLog.Instance.SwapContext = null;
						});
					}
					else
					{
						CurrentLog.Instance.IsFromExercise = true;
						CurrentLog.Instance.CurrentExercise = (ExerciceModel)e.Item;
                        await SolmeVel.Helpers.PagesFactory.PushAsync<Screens.Workouts.CyravioSingleExercisePage>(false);
					}
				}
				else
				{
					AddMyOwnExercise();
				}
			}
			else
			{
				await PagesFactory.PushAsync<Subscription.SubscriptionPage>(false);
			}
		}

		/// <summary>
		/// First step of creation. The prompt's OnAction is AddExercisesAction, which continues the
		/// chain.
		/// </summary>
		void AddMyOwnExercise()
		{
			var result = UserDialogs.Instance.Prompt(new PromptConfig
			{
				InputType = InputType.Name,
				IsCancellable = true,
				Title = AppResources.NewExercise,
				Message = AppResources.LetsNameYourNewExercise,
				Placeholder = AppResources.TapHereToEnterName,
				OkText = AppResources.Create,
				OnAction = AddExercisesAction,
				OnTextChanged = Name_OnTextChanged
			});
		}
		/// <summary>
		/// Prompts for a new name. Only an OK answer reaches RenameExercisesAction, and the new
		/// name gets the same first-letter capitalisation as creation.
		/// </summary>
		public void OnRename(object sender, EventArgs e)
		{
			Button button = (Button)sender;
			ExerciceModel model = (ExerciceModel)button.CommandParameter;
			var result = UserDialogs.Instance.Prompt(new PromptConfig
			{
				InputType = InputType.Default,
				IsCancellable = true,
				Title = $"{ AppResources.RenameExercise} \"{model.Label}\"",
				Placeholder = AppResources.EnterNewName,
				OkText = AppResources.Rename,
				OnAction = (response) =>
					{
						if (response.Ok)
						{
							RenameExercisesAction(button, model, response.Text);
						}
						return;
					},
				OnTextChanged = Name_OnTextChanged
			});
		}

		/// <summary>
		/// The position is looked up in `exercises` before the call. The list is rebuilt only when
		/// the server reports success and the model was found there. The label is set on the model
		/// first, so the model holds the new text whatever the server answers.
		/// </summary>
		public async void RenameExercisesAction(Button sender, ExerciceModel model, string newLabel)
		{
			var itemIndex = exercises.IndexOf(model);
			model.Label = newLabel;
			bool renameResult = (await SolmeVelRestClient.Instance.RenameExercise(model)).Result;
			if (renameResult && itemIndex >= 0)
			{
				exercises.RemoveAt(itemIndex);
				exercises.Insert(itemIndex, model);
				await UpdateExerciseList();
			}
		}

		/// <summary>
		/// First drops any saved swap for the current workout template that targets this exercise.
		/// `First` throws when none matches, and the catch only logs, so the server delete still
		/// runs.
		/// </summary>
		public async void DeleteExercisesAction(ExerciceModel model)
		{
			var itemIndex = exerciseItemsResult.IndexOf(model);
			try
			{
				SwapExerciseContext deleteSwapContext = ((App)Xamarin.Forms.Application.Current).SwapExericesContexts.Swaps
					.First(s => s.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id &&
					s.TargetExerciseId == model.Id);

				if (((App)Xamarin.Forms.Application.Current).SwapExericesContexts.Swaps.Contains(deleteSwapContext))
				{
					((App)Xamarin.Forms.Application.Current).SwapExericesContexts.Swaps.Remove(deleteSwapContext);
					((App)Xamarin.Forms.Application.Current).SwapExericesContexts.SaveContexts();
				}
			}
			catch (Exception exc)
			{
				Debug.WriteLine(exc);
			}

			// The displayed collections are touched only after the server confirms the delete.
			bool deleteResult = (await SolmeVelRestClient.Instance.DeleteExercise(model)).Result;
			if (deleteResult)
			{
				exerciseItemsResult.RemoveAt(itemIndex);
				this.exerciseItems.Remove(model);
			}
		}

		/// <summary>
		/// Deletion happens only after the user confirms. The dialog names the exercise being
		/// removed.
		/// </summary>
		public void OnDelete(object sender, EventArgs e)
		{
			Button button = (Button)sender;
			ExerciceModel model = (ExerciceModel)button.CommandParameter;
			UserDialogs.Instance.Confirm(new ConfirmConfig
			{
				Title = AppResources.DeleteExercise,
				Message = $"{ AppResources.PermanentlyDelete} \"{model.Label}\"?",
				OkText = AppResources.Delete,
				CancelText = AppResources.Cancel,
				OnAction = (obj) =>
				{
					if (obj)
					{
						DeleteExercisesAction(model);
					}
					return;
				}
			});
		}
		/// <summary>
		/// After the server reset, backdates both NbRepsGeneratedTime keys for this exercise to one
		/// day before now. For example, Id 42 writes "NbRepsGeneratedTime42Normal" and
		/// "NbRepsGeneratedTime42RestPause".
		/// </summary>
		public async void ResetExercisesAction(ExerciceModel model)
		{
			var newReco = await SolmeVelRestClient.Instance.ResetExercise(model);
			LocalDBManager.Instance.SetDBReco($"NbRepsGeneratedTime{model.Id}Normal", DateTime.Now.AddDays(-1).ToString());
			LocalDBManager.Instance.SetDBReco($"NbRepsGeneratedTime{model.Id}RestPause", DateTime.Now.AddDays(-1).ToString());
		}
		/// <summary>
		/// Publishes the exercise as WorkoutTemplateCurrentExercise. System exercises open
		/// ExerciseSettingsPage. Custom ones open ExerciseCustomSettingsPage after this view's type
		/// is recorded in CurrentLog.ExerciseSettingsPage.
		/// </summary>
		public async void OnReset(object sender, EventArgs e)
		{
			ExerciceModel model = (ExerciceModel)((Button)sender).CommandParameter;
			CurrentLog.Instance.WorkoutTemplateCurrentExercise = model;
			if (model.IsSystemExercise)
			{
				await PagesFactory.PushAsync<ExerciseSettingsPage>(false);
			}
			else
			{
				CurrentLog.Instance.ExerciseSettingsPage = this.GetType();
				await PagesFactory.PushAsync<ExerciseCustomSettingsPage>(false);
			}

			// Close the menu
			OnCancelClicked(sender, e);
		}

		void OnBindingContextChanged(object sender, EventArgs e)
		{
			base.OnBindingContextChanged();

			if (((Xamarin.Forms.View)sender).BindingContext == null)
				return;

			var isSystemExercise = ((ExerciceModel)((Xamarin.Forms.View)sender).BindingContext).IsSystemExercise;
		}

		/// <summary>
		/// Header tap flips the section's Expanded state. The header's BindingContext must be a
		/// BodyPartSection.
		/// </summary>
		void Section_Tapped(object sender, EventArgs e)
		{
			BodyPartSection item = (BodyPartSection)((StackLayout)sender).BindingContext;
			item.Expanded = !item.Expanded;
		}

		void NewExerciseTapped(object sender, EventArgs e)
		{
			AddMyOwnExercise();
		}

		/// <summary>
		/// Rebuilds all sections from `exercises` and does nothing until the first load has set it.
		/// The three collections are cleared first, so repeated calls never duplicate rows.
		/// </summary>
		private async Task UpdateExerciseList()
		{

			if (exercises == null)
			{
				return;
			}

			exerciseItems.Clear();
			exerciseItemsResult.Clear();
			ExeList.Clear();

			var collection = exercises.ToList();
			// With a swap in progress and a known source body part, builds exactly two sections.
			// The first holds that part's exercises and starts expanded. The second holds all
			// others ordered by BodyPartId and starts collapsed. A null SourceBodyPartId leaves
			// ExeList empty, so the normal grouping below runs instead.
			if (CurrentLog.Instance.SwapContext != null) 
			{
				var swapContext = CurrentLog.Instance.SwapContext;
				if (swapContext.SourceBodyPartId != null)
				{
					var results = collection.Where(x => x.BodyPartId == swapContext.SourceBodyPartId).ToList();
					var others = collection.Where(x => x.BodyPartId != swapContext.SourceBodyPartId).ToList();

					BodyPartModel mainModel = new BodyPartModel
					{
						Label = $"{ AppThemeConstants.GetBodyPartName(swapContext.SourceBodyPartId)} exercises"
					};
					foreach (var item in results)
					{
						mainModel.Exercices.Add(item);
					}
					BodyPartSection mainSection = new BodyPartSection(mainModel, true);
					ExeList.Add(mainSection);

					BodyPartModel otherModel = new BodyPartModel
					{
						Label = "Other exercises",
					};
					foreach (var item in others.OrderBy(x => x.BodyPartId))
					{
						otherModel.Exercices.Add(item);
					}
					BodyPartSection otherSection = new BodyPartSection(otherModel, false);
					ExeList.Add(otherSection);


					ExpandableList.ItemsSource = ExeList;
				}

			}


			// Normal case: one collapsed section per BodyPartId, in first-seen order within
			// ExeList. The list itself is bound to a name-sorted view. Every exercise here needs a
			// BodyPartId, because the section Id reads the key's Value.
			if (ExeList.Count == 0)
			{
				foreach (var item in collection.GroupBy(x => x.BodyPartId).ToList())
				{
					BodyPartModel model = new BodyPartModel
					{
						Label = AppThemeConstants.GetBodyPartName(item.Key),
						Id = (int)item.Key.Value
					};
					foreach (var ex in item)
					{
						model.Exercices.Add(ex);
					}
					BodyPartSection section = new BodyPartSection(model, false);
					ExeList.Add(section);
				}
				ExpandableList.ItemsSource = ExeList.OrderBy(x => x.Name);
			}


			foreach (var item in collection)
			{
				exerciseItems.Add(item);
			}

			// After this line both fields refer to the same collection.
			exerciseItemsResult = exerciseItems;
		}

		/// <summary>
		/// Runs only when the name prompt was accepted. It asks whether the exercise is bodyweight:
		/// OK means yes, Cancel means no, and both answers continue to AskForIsEasy with a new
		/// AddUserExerciseModel.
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
						OnAction = async ok =>
						{
							AddUserExerciseModel newUserExercise = new AddUserExerciseModel
							{
								Username = LocalDBManager.Instance.GetDBSetting("email").Value,
								ExerciseName = response.Text,
								IsBodyweight = ok
							};


							AskForIsEasy(newUserExercise);
						}
					};
					// Waits 100 ms after the name prompt's callback before opening the next
					// dialog.
					await Task.Delay(100);
					UserDialogs.Instance.Confirm(bodyweightConfirm);
				}
				catch (Exception exc)
				{
					await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.Error);
				}
			}
		}




		/// <summary>
		/// Stores the model in the shared field that the next steps complete, then shows the
		/// difficulty popup. The chain pauses until one of the three tap handlers runs.
		/// </summary>
		async void AskForIsEasy(AddUserExerciseModel newUserExercise)
		{
			newAddUserExercise = newUserExercise;

			EasyPopupStack.IsVisible = true;
		}

		/// <summary>
		/// "Hard" leaves both IsMedium and IsEasy at their defaults. The other two handlers set
		/// exactly one of them before moving on.
		/// </summary>
		void HardAction_Tapped(object sender, EventArgs e)
		{
			EasyPopupStack.IsVisible = false;
			CreateNewExercise();
		}
		void EasierAction_Tapped(object sender, EventArgs e)
		{
			EasyPopupStack.IsVisible = false;
			newAddUserExercise.IsMedium = true;
			CreateNewExercise();
		}
		void EasiestAction_Tapped(object sender, EventArgs e)
		{
			EasyPopupStack.IsVisible = false;
			newAddUserExercise.IsEasy = true;
			CreateNewExercise();
		}

		/// <summary>
		/// The action sheet maps each label to the BodyPartId written into the pending model. For
		/// example, "Chest" sets 3 and "Legs" sets 8. Each choice then continues to CreateExercise.
		/// </summary>
		async void CreateNewExercise()
		{
			ActionSheetConfig action = new ActionSheetConfig();
			action.Add("Abs", () =>
			{
				newAddUserExercise.BodyPartId = 7;
				CreateExercise();
			});
			action.Add("Back", () =>
			{
				newAddUserExercise.BodyPartId = 4;
				CreateExercise();
			});
			action.Add("Biceps", () =>
			{
				newAddUserExercise.BodyPartId = 5;
				CreateExercise();
			});
			action.Add("Calves", () =>
			{
				newAddUserExercise.BodyPartId = 9;
				CreateExercise();
			});
			action.Add("Chest", () =>
			{
				newAddUserExercise.BodyPartId = 3;
				CreateExercise();
			});
			action.Add("Forearm", () =>
			{
				newAddUserExercise.BodyPartId = 11;
				CreateExercise();
			});
			action.Add("Legs", () =>
			{
				newAddUserExercise.BodyPartId = 8;
				CreateExercise();
			});
			action.Add("Neck", () =>
			{
				newAddUserExercise.BodyPartId = 10;
				CreateExercise();
			});
			action.Add("Shoulders", () =>
			{
				newAddUserExercise.BodyPartId = 2;
				CreateExercise();
			});
			action.Add("Triceps", () =>
			{
				newAddUserExercise.BodyPartId = 6;
				CreateExercise();
			});
			action.SetTitle("Body part");

			UserDialogs.Instance.ActionSheet(action);
		}

		/// <summary>
		/// Fades an image in whenever its Source changes: opacity drops to 0 and then rises to 1
		/// over 1000 ms.
		/// </summary>
		void StateImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("Source"))
			{
				(sender as Image).Opacity = 0;
				(sender as Image).FadeTo(1, 1000);
			}
		}

		/// <summary>
		/// Last step of creation. The BodyPartId chosen earlier is copied onto the returned model,
		/// so it groups under that section when appended and the list is rebuilt. The new exercise
		/// then opens on the single-exercise page. Failures are only logged.
		/// </summary>
		async void FinalCreateExercise()
		{
			try
			{

				var newExercise = await SolmeVelRestClient.Instance.CreateNewExercise(newAddUserExercise);
				newExercise.BodyPartId = newAddUserExercise.BodyPartId;

				exercises.Add(newExercise);

				await UpdateExerciseList();

				CurrentLog.Instance.IsFromExercise = true;
				CurrentLog.Instance.CurrentExercise = newExercise;
                await SolmeVel.Helpers.PagesFactory.PushAsync<Screens.Workouts.CyravioSingleExercisePage>(false);
			}
			catch (Exception exc)
			{
				Debug.WriteLine($"Create exercise error: {exc}");
			}
		}

		/// <summary>
		/// OK marks the exercise as unilateral (left and right trained separately), Cancel as both
		/// sides together. Either answer continues to AskForTimeBasedExercise.
		/// </summary>
		async void CreateExercise()
		{
			var sidesConfirm = new ConfirmConfig()
			{
				Title = "Left/right side separately?",
				Message = "Train your left and right sides separately, or both sides together?",
				OkText = "Left/right separately",
				CancelText = "Both sides together",
				OnAction = async ok =>
				{
					newAddUserExercise.IsUnilateral = ok;
					AskForTimeBasedExercise();
				}
			};
			await Task.Delay(100);
			UserDialogs.Instance.Confirm(sidesConfirm);
		}


		/// <summary>
		/// Choosing "Seconds" makes the exercise time-based and also forces IsBodyweight to true,
		/// replacing the earlier bodyweight answer. "Reps" only clears IsTimeBased.
		/// </summary>
		async void AskForTimeBasedExercise()
		{
			var confimConfi = new ConfirmConfig
			{
				Message = "Should this exercise progress in reps or seconds?",
				OkText = "Seconds",
				CancelText = AppResources.Reps,
			};

			var isTimeBased = await UserDialogs.Instance.ConfirmAsync(confimConfi);

			if (isTimeBased)
			{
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
		/// Case-insensitive substring filter over `exerciseItems`, regrouped with the same rules as
		/// UpdateExerciseList. The difference is that every section here starts expanded. An empty
		/// search text matches every exercise and restores the full list.
		/// </summary>
		void Handle_SearchTextChanged(object sender, TextChangedEventArgs e)
		{
			var filtered = exerciseItems.Where(x => x.Label.ToLowerInvariant().Contains(e.NewTextValue.ToLowerInvariant())).ToList();

			ExeList.Clear();

			if (CurrentLog.Instance.SwapContext != null)
			{
				var swapContext = CurrentLog.Instance.SwapContext;
				if (swapContext.SourceBodyPartId != null)
				{
					var results = filtered.Where(x => x.BodyPartId == swapContext.SourceBodyPartId).ToList();
					var others = filtered.Where(x => x.BodyPartId != swapContext.SourceBodyPartId).ToList();

					BodyPartModel mainModel = new BodyPartModel
					{
						Label = $"{ AppThemeConstants.GetBodyPartName(swapContext.SourceBodyPartId)} exercises"
					};
					foreach (var item in results)
					{
						mainModel.Exercices.Add(item);
					}
					BodyPartSection mainSection = new BodyPartSection(mainModel, true);
					ExeList.Add(mainSection);

					BodyPartModel otherModel = new BodyPartModel
					{
						Label = "Other exercises",
					};
					foreach (var item in others.OrderBy(x => x.BodyPartId))
					{
						otherModel.Exercices.Add(item);
					}
					BodyPartSection otherSection = new BodyPartSection(otherModel, true);
					ExeList.Add(otherSection);


					// ItemsSource is assigned through the main thread. ExeList is cleared and
					// refilled here synchronously.
					Device.BeginInvokeOnMainThread(() =>
					{
						ExpandableList.ItemsSource = ExeList;
					});
				}

			}


			if (ExeList.Count == 0)
			{
				foreach (var item in filtered.GroupBy(x => x.BodyPartId).ToList())
				{
					BodyPartModel model = new BodyPartModel
					{
						Label = AppThemeConstants.GetBodyPartName(item.Key),
						Id = (int)item.Key.Value
					};
					foreach (var ex in item.ToList())
					{
						model.Exercices.Add(ex);
					}
					BodyPartSection section = new BodyPartSection(model, true);
					ExeList.Add(section);
				}
				Device.BeginInvokeOnMainThread(() =>
				{
					ExpandableList.ItemsSource = ExeList.OrderBy(x => x.Name);
				});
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

		/// <summary>
		/// Clearing the entry raises TextChanged, which rebuilds the unfiltered sections and hides
		/// BtnCancel.
		/// </summary>
		void Handle_CancelTapped(object sender, EventArgs e)
		{
			SearchEntry.Text = "";
		}
	}
}

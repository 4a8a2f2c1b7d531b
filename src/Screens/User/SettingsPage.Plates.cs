/*
 * Manages the settings page's list of weight plates: adding, recounting and deleting plates, plus
 * input filters for the prompts and entry fields. Adding a plate chains two prompts: NewPlates
 * asks for the weight, then AddPlatesCounts asks for the count and inserts the plate. Each change
 * to platesItems resizes PlatesListView at 45 units per row and then calls SaveEquipments.
 * SaveEquipments writes the whole list to a local setting chosen by the current mass unit.
 */
using System;
using SolmeVel.Layout;
using Xamarin.Forms;
using SolmeVel.Constants;
using System.Globalization;
using Acr.UserDialogs;
using SolmeVel.Resx;
using Rg.Plugins.Popup.Services;
using SolmeVel.Views;

namespace SolmeVel.Screens.User
{
	public partial class SettingsPage : SolmeVelPage, IActiveAware
	{
		void ExerciseRepsPopup_OnTextChanged(PromptTextChangedArgs obj)
		{
			// Accepts digits only. On any other text it drops the last character and reparses it
			// as a double, so "12a" becomes "12", and "a" becomes "" and then "0" because a failed
			// TryParse leaves number at 0.
			if (!System.Text.RegularExpressions.Regex.IsMatch(obj.Value, @"^\d+(?:)?$",
						System.Text.RegularExpressions.RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(250)))
			{
				if (!string.IsNullOrEmpty(obj.Value))
				{
					obj.Value = obj.Value.Substring(0, obj.Value.Length - 1);
					double number;
					double.TryParse(obj.Value, out number);
					obj.Value = number.ToString();
				}
			}
		}

		public void OnDelete(object sender, EventArgs e)
		{
			var button = (Button)sender;
			var m = (PlateModel)button.CommandParameter;
			var prompt = new ConfirmConfig
			{
				Title = AppResources.DeletePlates,
				Message = $"{AppResources.PermanentlyDelete} \"{m.Label}\"?",
				OkText = AppResources.Delete,
				CancelText = AppResources.Cancel,
				OnAction = (obj) =>
				{
					if (obj)
					{
						// System plates stay in the list even when the user confirms.
						if (!m.IsSystemPlates)
						{
							platesItems.Remove(m);
							// Each row takes 45 units, so six plates give a height of 270.
							PlatesListView.HeightRequest = platesItems.Count * 45;
							this.SaveEquipments();
						}
					}
				}
			};
			 UserDialogs.Instance.Confirm(prompt);
		}

		void AskForEditCounts(PlateModel m)
		{
			var prompt = new PromptConfig
			{
				InputType = InputType.Number,
				IsCancellable = true,
				Title = $"{AppResources.EditPlateCount}",
				Message = AppResources.EnterNewCount,
				Placeholder = AppResources.TapToEnterHowMany,
				Text = m.Value.ToString(),
				OkText = AppResources.Edit,
				OnAction = (weightResponse) =>
				{
					// Blank or negative input closes the prompt with no change.
					if (string.IsNullOrWhiteSpace(weightResponse.Value) || Convert.ToDecimal(weightResponse.Value, CultureInfo.InvariantCulture) < 0)
					{
						return;
					}

					try
					{
						// A non-integer such as "2.5" throws here, and the empty catch leaves the
						// count unchanged.
						int weight = Convert.ToInt32(weightResponse.Value, CultureInfo.InvariantCulture);
						m.Value = weight;
						this.SaveEquipments();
					}
					catch (Exception)
					{
					}
				}
			};

			prompt.OnTextChanged += ExerciseRepsPopup_OnTextChanged;
			 UserDialogs.Instance.Prompt(prompt);
		}

		async void NewPlates()
		{
			var plateModel = new PlateModel();
			var unitSetting = LocalDBManager.Instance.GetDBSetting("massunit").Value;
			// Any unit other than "lb" is labelled kg.
			string weightType = unitSetting == "lb" ? "lbs" : "kg";
			plateModel.WeightType = weightType;
			var prompt = new PromptConfig
			{
				InputType = (Device.RuntimePlatform.Equals("Android")) ? InputType.Phone : InputType.DecimalNumber,
				IsCancellable = true,
				Title = AppResources.AddPlateWeight ?? "",
				Message = AppResources.EnterWeights + " " + AppResources._in + " " + weightType,
				Placeholder = AppResources.EnterWeights,
				OkText = AppResources.Add,
				OnAction = (weightResponse) =>
				{
					if (string.IsNullOrWhiteSpace(weightResponse.Value) || Convert.ToDecimal(weightResponse.Value, CultureInfo.InvariantCulture) < 0)
					{
						return;
					}
                    // Commas become dots so "2,5" is read as 2.5 under the invariant culture.
                    decimal weight = Convert.ToDecimal(weightResponse.Value.Replace(",", "."), CultureInfo.InvariantCulture);
					plateModel.Key = weight.ToString().ReplaceWithDot();
                    // The plate is only added to the list once the count prompt succeeds.
                    this.AddPlatesCounts(plateModel);
				}
			};

			prompt.OnTextChanged += FirsttimeExercisePopup_OnTextChanged;
			 UserDialogs.Instance.Prompt(prompt);
		}

		async void AddPlatesCounts(PlateModel m)
		{
			
			var prompt = new PromptConfig
			{
				InputType = InputType.Number,
				IsCancellable = true,
				Title = $"{AppResources.AddPlateCount}",
				Message = AppResources.EnterNewCount,
				Placeholder = AppResources.TapToEnterHowMany,
				OkText = AppResources.Add,
				OnAction = async (weightResponse) =>
				{
					// The count must be at least 1.
					if (string.IsNullOrWhiteSpace(weightResponse.Value) || Convert.ToDecimal(weightResponse.Value, CultureInfo.InvariantCulture) < 1)
					{
						return;
					}
					try
					{
						int weight = Convert.ToInt32(weightResponse.Value, CultureInfo.InvariantCulture);
						m.Value = weight;
						// User-added plates are marked non-system so OnDelete can remove them.
						m.IsSystemPlates = false;
						// Inserts before the last item so that item stays at the end; with 5 items
						// the new plate goes to index 4.
						platesItems.Insert(platesItems.Count-1, m);
						PlatesListView.HeightRequest = platesItems.Count * 45;
						this.SaveEquipments();
					}
					catch (Exception)
					{
					}
				}
			};

			prompt.OnTextChanged += ExerciseRepsPopup_OnTextChanged;
			 UserDialogs.Instance.Prompt(prompt);
		}

		void Reminder_Click(object sender, EventArgs args)
		{
			// The popup is pushed with animation and the call is not awaited.
			PopupNavigation.Instance.PushAsync(new ReminderPopup(), true);
		}

		void SaveEquipments()
		{
			string unit = LocalDBManager.Instance.GetDBSetting("massunit").Value;
			// "kg" saves to PlatesKg, and every other unit saves to PlatesLb.
			if (unit == "kg")
			{
				string plates = "";
				foreach (var item in platesItems)
				{
					// Items with Id -1 are left out of the saved list.
					if (item.Id == -1)
						continue;
					// plates starts as "" and is never null, so every entry gets a leading "|".
					// Plates 20×2 and 10×4 save as "|20_2_True|10_4_False".
					if (plates != null)
						plates += "|";
					plates += $"{item.Key}_{item.Value}_{item.IsSystemPlates}";
				}
				LocalDBManager.Instance.SetDBSetting("PlatesKg", plates);
			}
			else
			{
				string plates = "";
				foreach (var item in platesItems)
				{
					if (item.Id == -1)
						continue;
					if (plates != null)
						plates += "|";
					plates += $"{item.Key}_{item.Value}_{item.IsSystemPlates}";
				}
				LocalDBManager.Instance.SetDBSetting("PlatesLb", plates);
			}
		}

		void SetEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			var elem = (Entry)sender;
			// Allows digits with at most two decimals after a dot or comma. Otherwise the last
			// character is trimmed, so "12.345" becomes "12.34". Setting Text fires this handler
			// again, which keeps trimming until the text matches.
			if (!System.Text.RegularExpressions.Regex.IsMatch(e.NewTextValue.Replace(",", "."), @"^\d+(?:[\.,]\d{0,2})?$",
						System.Text.RegularExpressions.RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(250)))
			{
				if (!string.IsNullOrEmpty(e.NewTextValue))
				{
					elem.Text = e.NewTextValue.Substring(0, e.NewTextValue.Length - 1);
				}
			}
		}
	}
}

using System.ComponentModel;
using System.Globalization;
using Acr.UserDialogs;
using SolmeVel.Message;
using Xamarin.Forms;

namespace SolmeVel.Cells
{
    // One set of an exercise in a workout: its title, its number, the reps and the weight. The set
    // to do now (IsNext) has both in fields and a "Save set" button; a saved set shows them as
    // text. The page hears of the set through MessagingCenter: SaveSetMessage when it is saved
    // (or, from "Finish exercise" on the last set, when the exercise is done),
    // WeightRepsUpdatedMessage when its reps or weight were edited, and UpdateSetTitleMessage once
    // the first work set's reps in reserve are known (the page may then change the sets after it,
    // so CellUpdateMessage follows to show them again).
    public class SetCell : ViewCell
    {
        readonly Label headerLabel, titleLabel, setNoLabel, valuesLabel;
        readonly Entry repsEntry, weightEntry;
        readonly Button saveButton, finishButton;
        WorkoutLogSerieModelRef set;

        public SetCell()
        {
            headerLabel = new Label { FontAttributes = FontAttributes.Bold };
            headerLabel.SetBinding(Label.TextProperty, nameof(WorkoutLogSerieModelRef.HeaderTitle));
            titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, nameof(WorkoutLogSerieModelRef.SetTitle));
            setNoLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
            setNoLabel.SetBinding(Label.TextProperty, nameof(WorkoutLogSerieModelRef.SetNo));
            valuesLabel = new Label { VerticalTextAlignment = TextAlignment.Center };

            repsEntry = new Entry { Keyboard = Keyboard.Numeric, WidthRequest = 70 };
            repsEntry.SetBinding(Entry.TextProperty, nameof(WorkoutLogSerieModelRef.Reps));
            weightEntry = new Entry { Keyboard = Keyboard.Numeric, WidthRequest = 90 };
            weightEntry.SetBinding(Entry.TextProperty, nameof(WorkoutLogSerieModelRef.WeightDouble));
            repsEntry.Unfocused += (sender, e) => Edited();
            weightEntry.Unfocused += (sender, e) => Edited();

            saveButton = new Button { Text = "Save set" };
            saveButton.Clicked += (sender, e) => SaveSet();
            finishButton = new Button { Text = "Finish exercise" };
            finishButton.Clicked += (sender, e) => FinishExercise();

            View = new StackLayout
            {
                Padding = new Thickness(20, 5),
                Spacing = 2,
                Children =
                {
                    headerLabel,
                    titleLabel,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { setNoLabel, valuesLabel, repsEntry, weightEntry }
                    },
                    saveButton,
                    finishButton
                }
            };
        }

        protected override void OnBindingContextChanged()
        {
            if (set != null)
                set.PropertyChanged -= Set_PropertyChanged;
            base.OnBindingContextChanged();
            set = BindingContext as WorkoutLogSerieModelRef;
            if (set != null)
                set.PropertyChanged += Set_PropertyChanged;
            Show();
        }

        void Set_PropertyChanged(object sender, PropertyChangedEventArgs e) => Show();

        void Show()
        {
            View.IsVisible = set != null;
            if (set == null)
                return;
            var unit = LocalDBManager.Instance.GetDBSetting("massunit")?.Value == "kg" ? "kg" : "lbs";
            var repsName = set.IsTimeBased ? "secs" : "reps";
            var editable = set.IsNext && !set.IsExerciseFinished && (!set.IsFinished || set.IsEditing);

            headerLabel.IsVisible = set.IsHeaderCell && !string.IsNullOrEmpty(set.HeaderTitle);
            titleLabel.IsVisible = !string.IsNullOrEmpty(set.SetTitle);
            repsEntry.Placeholder = repsName;
            weightEntry.Placeholder = unit;
            repsEntry.IsVisible = editable;
            weightEntry.IsVisible = editable && !set.IsBodyweight;
            valuesLabel.IsVisible = !editable;
            valuesLabel.Text = set.IsBodyweight
                ? $"{set.Reps} {repsName}"
                : $"{set.Reps} {repsName} x {set.WeightDouble} {unit}";
            if (set.IsFinished && !set.IsEditing)
                valuesLabel.Text += " (done)";
            saveButton.IsVisible = editable;
            finishButton.IsVisible = set.IsLastSet && set.IsFinished && !set.IsEditing && !set.IsExerciseFinished;
        }

        void Edited()
        {
            if (set != null)
                MessagingCenter.Send(new WeightRepsUpdatedMessage { model = set }, nameof(WeightRepsUpdatedMessage));
        }

        void SaveSet()
        {
            var saved = set;
            if (saved == null)
                return;
            repsEntry.Unfocus();
            weightEntry.Unfocus();
            var firstSave = !saved.IsFinished;
            saved.IsFinished = true;
            saved.IsEditing = false;
            saved.IsNext = false;
            MessagingCenter.Send(new SaveSetMessage { model = saved, IsFinishExercise = false }, nameof(SaveSetMessage));
            if (firstSave && saved.IsFirstWorkSet && !saved.IsWarmups)
                AskRepsInReserve(saved);
        }

        void FinishExercise()
        {
            if (set != null)
                MessagingCenter.Send(new SaveSetMessage { model = set, IsFinishExercise = true }, nameof(SaveSetMessage));
        }

        // How hard the first work set was: with no reps left (0), the page lightens the sets
        // after it.
        static void AskRepsInReserve(WorkoutLogSerieModelRef saved)
        {
            var config = new ActionSheetConfig();
            config.SetTitle("How many more reps could you have done?");
            foreach (var rir in new[] { 0, 1, 2, 3, 4 })
            {
                var value = rir;
                config.Add(rir == 4 ? "4 or more" : rir.ToString(CultureInfo.InvariantCulture), () =>
                {
                    saved.RIR = value;
                    MessagingCenter.Send(new UpdateSetTitleMessage { model = saved }, nameof(UpdateSetTitleMessage));
                    MessagingCenter.Send(new CellUpdateMessage(), nameof(CellUpdateMessage));
                });
            }
            config.SetCancel("Skip");
            UserDialogs.Instance.ActionSheet(config);
        }
    }
}

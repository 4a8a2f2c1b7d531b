using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using SolmeVelWebApiSharedModel;

namespace SolmeVel.Helpers
{
    // A group of a grouped exercise list: its header shows the body part, and its rows are the
    // exercises while it is expanded (none while collapsed).
    public class BodyPartSection : ObservableCollection<ExerciceModel>
    {
        readonly BodyPartModel bodyPart;
        bool expanded;

        public BodyPartSection(BodyPartModel bodyPart, bool expand)
        {
            this.bodyPart = bodyPart;
            expanded = expand;
            Fill();
        }

        public int Id => bodyPart.Id;

        public string Name => bodyPart.Label;

        public bool Expanded
        {
            get => expanded;
            set
            {
                if (expanded == value)
                    return;
                expanded = value;
                Fill();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Expanded)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(StateIcon)));
            }
        }

        void Fill()
        {
            Clear();
            if (expanded)
            {
                foreach (var exercise in bodyPart.Exercices)
                    Add(exercise);
            }
        }

        // The header's arrow: up while expanded, down while collapsed.
        public string StateIcon => expanded ? "up_arrow.png" : "down_arrow.png";

        // Bound to the header's tap; the pages toggle Expanded in their own tap handler.
        public ICommand HeaderClickCommand { get; set; }
    }
}

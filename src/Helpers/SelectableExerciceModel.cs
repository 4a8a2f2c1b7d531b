using System.ComponentModel;
using SolmeVelWebApiSharedModel;

namespace SolmeVel.Helpers
{
    // An exercise with a switch in a list where the user picks exercises.
    public class SelectableExerciceModel : ExerciceModel, INotifyPropertyChanged
    {
        bool isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}

using System;
using System.ComponentModel;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>
    /// A set being logged, shown in a list while the exercise goes on: it tells the list when
    /// its label changes, and asks its owner for its number.
    /// </summary>
    public class WorkoutLogSerieModelEx : WorkoutLogSerieModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Asked for the set's number when its label is built.</summary>
        public event Func<string> OnGetIndex;

        /// <summary>"Set n: reps x weight", n coming from <see cref="OnGetIndex"/>.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public string SetLabel
        {
            get
            {
                var index = OnGetIndex?.Invoke();
                var prefix = string.IsNullOrEmpty(index) ? "Set" : $"Set {index}";
                var weight = Weight == null ? "" : $" x {Weight.Kg:0.##} kg / {Weight.Lb:0.##} lb";
                return $"{prefix}: {Reps}{weight}";
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

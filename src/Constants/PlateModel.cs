using System.ComponentModel;

namespace SolmeVel.Constants
{
    // A row of the settings' plate list: Value plates of the weight Key, in WeightType. The row
    // with Id -1 is the one to tap to add plates; its Key is that invitation.
    public class PlateModel : INotifyPropertyChanged
    {
        string key;
        int count;
        string weightType;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }

        // The weight, as text ("20", "2.5").
        public string Key
        {
            get => key;
            set => Set(ref key, value, nameof(Key));
        }

        // How many.
        public int Value
        {
            get => count;
            set => Set(ref count, value, nameof(Value));
        }

        // "kg", or "lb" / "lbs".
        public string WeightType
        {
            get => weightType;
            set => Set(ref weightType, value, nameof(WeightType));
        }

        // The plates that come with the app (they can't be deleted).
        public bool IsSystemPlates { get; set; }

        // What the row shows: "6 x 20 kg", or the invitation of the Id -1 row.
        public string Label => Id == -1 ? Key : $"{Value} x {Key} {(WeightType == "lb" ? "lbs" : WeightType)}";

        void Set<T>(ref T field, T value, string name)
        {
            if (Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Label)));
        }
    }

    // A row of the settings' dumbbell list; the row with Id -1 is the one to tap to add one.
    public class DumbellModel
    {
        public int Id { get; set; }

        // The weight, as text, or the invitation of the Id -1 row.
        public string Key { get; set; }

        public string Label => Key;
    }
}

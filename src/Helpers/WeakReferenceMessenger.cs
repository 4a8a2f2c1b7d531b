using Xamarin.Forms;

namespace SolmeVel.Helpers
{
    // The message bus the workout list uses for set navigation: a message is sent through
    // MessagingCenter under its class name, so a receiver subscribes with
    // MessagingCenter.Subscribe<TMessage>(this, nameof(TMessage), ...).
    public class WeakReferenceMessenger
    {
        public static WeakReferenceMessenger Default { get; } = new WeakReferenceMessenger();

        WeakReferenceMessenger()
        {
        }

        public TMessage Send<TMessage>(TMessage message) where TMessage : class
        {
            MessagingCenter.Send(message, typeof(TMessage).Name);
            return message;
        }
    }

    // Asks the workout list to scroll to Set, the set to do now (null when none).
    public class GotoSetMessage
    {
        public WorkoutLogSerieModelRef Set { get; set; }
    }

    // Tells that the weight of the exercise shown changed.
    public class ExWeightChangedMessage
    {
    }
}

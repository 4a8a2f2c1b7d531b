using SolmeVel.Helpers;
using Xamarin.Forms;

namespace SolmeVel.Cells
{
    // The rows of a chat: each message is an OutgoingViewCell; the empty Messages the chat adds
    // after its oldest message (no sender) is an EmptyCell.
    public class ChatDataTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate messageTemplate = new DataTemplate(typeof(OutgoingViewCell));
        readonly DataTemplate endTemplate = new DataTemplate(typeof(EmptyCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
            string.IsNullOrEmpty((item as Messages)?.UserId) ? endTemplate : messageTemplate;
    }
}

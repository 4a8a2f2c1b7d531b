/*
 * A chat cell for outgoing messages that, whenever its binding context changes, shows either a
 * fixed admin image or a coloured initial badge for the sender. Badge colours are kept per user id
 * in a shared dictionary, so every later cell for that user reuses the first colour picked.
 * Tapping the username opens an action sheet only when the local user is the coach and the sender
 * is not. The sheet copies the sender id, or broadcasts a mute or unmute request through
 * MessagingCenter for another subscriber to handle.
 */
using Acr.UserDialogs;
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Message;
using SolmeVel.Resx;
using FFImageLoading.Transformations;
using Plugin.Toast;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutgoingViewCell : ViewCell
    {
        public OutgoingViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            try
            {
                // Any context that is not a Messages item casts to null, and the cell is then left
                // unchanged.
                var Model = this.BindingContext as Messages;
                if (Model == null)
                    return;

                if (Model.UserId.ToLower().Equals(ChatConstants.CoachEmail))
                {
                    imgOutProfilePic.IsVisible = true;
                    FrmProfile.IsVisible = false;
                    imgOutProfilePic.Source = "adminprofile.png";
                }
                else
                {
                    // The image source is cleared so an admin picture set earlier on this cell
                    // does not stay behind.
                    imgOutProfilePic.Source = null;
                    imgOutProfilePic.IsVisible = false;
                    FrmProfile.IsVisible = true;
                    // For example, nickname "anna" gives "A" and an empty nickname gives a blank
                    // badge; a null nickname throws, and the empty catch swallows it.
                    LblProfileText.Text = Model.Nickname.Length > 0 ? Model.Nickname.Substring(0, 1).ToUpper() : "";

                    // The random colour is used only when this user id has no stored colour yet,
                    // and it is then stored.
                    var RandonColor = AppThemeConstants.RandomColor;
                    if (AppThemeConstants.ProfileColor.ContainsKey(Model.UserId))
                    {
                        FrmProfile.BackgroundColor = AppThemeConstants.ProfileColor[Model.UserId];
                    }
                    else
                    {
                        AppThemeConstants.ProfileColor.Add(Model.UserId, RandonColor);
                        FrmProfile.BackgroundColor = RandonColor;
                    }
                }
            }
            catch (System.Exception )
            {

            }
        }

        private async void Username_Tapped(object sender, System.EventArgs e)
        {
            var message = this.BindingContext as Messages;
            if (message == null)
                return;

            if (!message.UserId.ToLower().Equals(ChatConstants.CoachEmail))
            {
                var email = LocalDBManager.Instance.GetDBSetting("email").Value;

                if (email.ToLower().Equals(ChatConstants.CoachEmail))
                {
                    // The flag is read when the sheet is built, so the message carries the state
                    // from before the tap.
                    var IsMuted = App.MutedUserList.Contains(message.UserId);

                    if (!message.UserId.ToLower().Equals(ChatConstants.CoachEmail))
                    {
                        var actionSheetConfig = new ActionSheetConfig();
                        actionSheetConfig.Add("Get " + message.UserId, () =>
                        {
                            // The clipboard write is not awaited, so the toast appears straight
                            // away.
                            Clipboard.SetTextAsync(message.UserId);
                            CrossToastPopUp.Current.ShowToastMessage("Email id copied to clipboard");
                        });

                        actionSheetConfig.Add(IsMuted ? $"Unmute {message.UserId}" : $"Mute {message.UserId}", () =>
                        {
                            MessagingCenter.Send(new MuteUnmuteUserMessage
                            {
                                IsMuted = IsMuted,
                                UserId = message.UserId
                            }, "MuteUnmuteUserMessage");
                        });

                        actionSheetConfig.SetCancel(AppResources.Cancel);

                        actionSheetConfig.SetTitle(IsMuted ? $"Get email or unmute {message.UserId}?" : $"Get email or mute {message.UserId}?");

                        UserDialogs.Instance.ActionSheet(actionSheetConfig);
                    }
                }
            }
        }

    }
}

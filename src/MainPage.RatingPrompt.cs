/*
 * Decides when to show a congratulations and rating prompt, and handles the replies to it.
 * Check10Days reads the stored creation date and the date the prompt last appeared, then either
 * shows the in-page prompt (CongPopupStack with LblCongTitle) or a trial-ending dialog. The Great,
 * Good and Bad tap handlers hide that prompt and follow with a confirm dialog that leads to the
 * store page, an invite mail or a support mail. The local "CongratulationsPopup" setting and
 * Config.LastOpenCongratsPopupDate together keep the prompt from repeating too often.
 */
using Acr.UserDialogs;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVel.Screens.History;
using SolmeVel.Screens.Subscription;
using SolmeVelWebApiSharedModel;
using FFImageLoading.Forms;
using OxyPlot;
using OxyPlot.Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using SlideOverKit;
using SQLite;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel
{
    public partial class MainPage : SolmeVelPage
    {
        /// <summary>
        /// Being async void, the caller cannot await it or see its errors, and any exception is
        /// swallowed by the catch below, so a bad stored value just means no prompt.
        /// </summary>
        async void Check10Days()
        {
            try
            {
                // The stored value is parsed as DateTime ticks, so without it there is no age to
                // measure and the method stops.
                var setting = LocalDBManager.Instance.GetDBSetting("creation_date");
                if (setting == null)
                   return;
                DateTime dateOfAppCreation = new DateTime(Convert.ToInt64(setting.Value));

                // The prompt appears at most once per calendar day: a "CongratulationsPopup" date
                // equal to today ends the check.
                if (LocalDBManager.Instance.GetDBSetting("CongratulationsPopup") != null)
                {
                    var popupDate = Convert.ToDateTime(LocalDBManager.Instance.GetDBSetting("CongratulationsPopup").Value);
                    if (popupDate.Date == DateTime.Now.Date)
                    {
                        return;
                    }
                }

                // Whole days since creation, truncated: 10.9 days counts as 10.
                int Day = (int)(DateTime.Now.ToUniversalTime() - dateOfAppCreation).TotalDays;
                // Days 10 to 14 inclusive form the trial window and always end the method here,
                // whichever branch runs.
                if (Day >= 10 && Day <= 14)
                {
                    // The date is saved before anything is shown, so the window prompt appears
                    // once per day even if the user dismisses it.
                    LocalDBManager.Instance.SetDBSetting("CongratulationsPopup",DateTime.Now.Date.ToString());
                    // When CanGoFurtherWithoughtLoader is true the rating prompt is shown;
                    // otherwise the user gets a trial reminder instead.
                    if (await CanGoFurtherWithoughtLoader())
                    {
                        LblCongTitle.Text = $"{AppResources.GreatYouHaveBeenWorkingOutFor} {Day} {AppResources.Days}. {AppResources.HowsYourExperienceWithSolmeVel}";
                        CongPopupStack.IsVisible = true;

                    }
                    else
                    {
                        ConfirmConfig confirmConfig = new ConfirmConfig
                        {
                            Title = AppResources.GotItExclamation,
                            Message = $"{AppResources.GreatYourFreeTrialEndsIn} {14 - Day} {AppResources.Days}. {AppResources.WouldYouLikeToLearnMoreAboutSigningUp}",
                            OkText = AppResources.LearnMore,
                            CancelText = AppResources.Cancel,
                            OnAction = async (ok) =>
                            {
                                if (ok)
                                {
                                    await PagesFactory.PushAsync<SubscriptionPage>(false);
                                }
                            }
                        };

                        UserDialogs.Instance.Confirm(confirmConfig);
                    }
                    return;
                }

                // Below 10 days nothing is shown; from here on Day is above 14.
                if (Day < 10)
                    return;
                if (DateTime.Now.ToUniversalTime().Date == dateOfAppCreation.Date)
                    return;
                // The monthly prompt needs at least 2 workouts last month and either a month since
                // the last congrats date, or that date being today with more than one calendar
                // month since creation.
                if (!(Config.LastOpenCongratsPopupDate.AddMonths(1) < DateTime.Now && workoutLogAverage.LastMonthWorkoutCount >= 2))
                {
                    if (!(Config.LastOpenCongratsPopupDate == DateTime.Now.Date && GetMonthDifference(dateOfAppCreation.Date, DateTime.Now.Date) > 1 && workoutLogAverage.LastMonthWorkoutCount >= 2))
                        return;
                }

                // Saving today here is what lets the second condition above match again later the
                // same day.
                Config.LastOpenCongratsPopupDate = DateTime.Now.Date;
                var monthNumber = GetMonthDifference(dateOfAppCreation.Date, DateTime.Now.Date);
                CongPopupStack.IsVisible = true;
                // Singular wording for exactly one month, plural otherwise.
                var appname = monthNumber == 1 ? $"1 {AppResources.Month}" : $"{monthNumber} {AppResources.months}";
                LblCongTitle.Text = $"{AppResources.CongYouHaveBeenWorkingOutFor} {appname}. {AppResources.HowsYourExperienceWithSolmeVel}";


                // Also marks today in the per-day guard checked at the start.
                LocalDBManager.Instance.SetDBSetting("CongratulationsPopup", DateTime.Now.Date.ToString());
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// Counts calendar-month boundaries and ignores the day, with the sign dropped. Start in
        /// month 11 and end in month 2 of the next year: 12*(-1)+11-2 = -3, giving 3.
        /// </summary>
        int GetMonthDifference(DateTime startDate, DateTime endDate)
        {
            return Math.Abs((12 * (startDate.Year - endDate.Year)) + startDate.Month - endDate.Month);
        }
        /// <summary>
        /// Users who have not rated are asked to rate; those who already have are offered an invite
        /// mail instead.
        /// </summary>
        void GreatAction_Tapped(object sender, EventArgs e)
        {
            CongPopupStack.IsVisible = false;

            if (!Config.RateAlreadyGiven)
            {
                ConfirmConfig confirmConfig = new ConfirmConfig()
                {
                    Title = AppResources.GreatExclamation,
                    Message = AppResources.RateUsOnStore,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.MaybeLater,
                    OnAction = async (ok) => { if (ok) YesAction_Tapped(sender, e); }
                };
                UserDialogs.Instance.Confirm(confirmConfig);
            }
            else
            {
                ConfirmConfig confirmConfig2 = new ConfirmConfig()
                {
                    Title = AppResources.GreatExclamation,
                    Message = AppResources.InviteAFriendToTrySolmeVelForFree,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.MaybeLater,
                    OnAction = async (ok) =>
                    {
                        if (ok)
                        {
                            // The body holds store links for both platforms because the mail app
                            // is opened with no recipient.
                            openInviteMail(AppResources.GreatNewWorkoutApp, "Check out this new workout app...\n\niPhone download: https://itunes.apple.com/app/workout-app/id0000000000?mt=8\n\nAndroid: https://play.google.com/store/apps/details?id=com.example.workoutapp&hl=en");
                        }
                    }
                };
                UserDialogs.Instance.Confirm(confirmConfig2);
            }

        }
        /// <summary>
        /// Logs the "good" rating to analytics and offers a support mail asking for improvements.
        /// </summary>
        void GoodAction_Tapped(object sender, EventArgs e)
        {
            CongPopupStack.IsVisible = false;
            _firebase.LogEvent("rating_good", "Good, but could be improved");
            ConfirmConfig confirmConfig = new ConfirmConfig
            {
                Title = AppResources.SendUsAQuickEmail,
                Message = AppResources.WeBelieveYourExperienceShouldBeSolidHowCanWeImprove,
                OkText = AppResources.SendEmail,
                CancelText = AppResources.Cancel,
                OnAction = async (ok) =>
                {
                    if (ok)
                    {
                        openMail("Suggestions to improve for SolmeVel");
                    }
                }
            };
            UserDialogs.Instance.Confirm(confirmConfig);
        }
        /// <summary>
        /// Same as the "good" handler but with its own event and mail subject.
        /// </summary>
        void BadAction_Tapped(object sender, EventArgs e)
        {
            CongPopupStack.IsVisible = false;
            _firebase.LogEvent("rating_bad", "Bad");
            ConfirmConfig confirmConfig = new ConfirmConfig
            {
                Title = AppResources.BadSorryToHearThat,
                Message = AppResources.WeBelieveYourExperienceShouldBeSolidSendQuickEmailHowCanWeImprove,
                OkText = AppResources.SendEmail,
                CancelText = AppResources.Cancel,
                OnAction = async (ok) =>
                {
                    if (ok)
                    {
                        openMail("Bad experience with SolmeVel");
                    }
                }
            };
            UserDialogs.Instance.Confirm(confirmConfig);
        }
        /// <summary>
        /// Opens the mail client addressed to support, with the subject appended to the URI as
        /// given.
        /// </summary>
        private void openMail(string subject)
        {
            Device.OpenUri(new Uri("mailto:support@workoutapp.example?subject=" + subject));
        }
        /// <summary>
        /// Subject and body are escaped, and null becomes empty; if opening the URI throws, nothing
        /// happens.
        /// </summary>
        private void openInviteMail(string subject, string body = "")
        {
            try
            {
                Device.OpenUri(new Uri("mailto:?subject=" + Uri.EscapeDataString(subject ?? "") + "&body=" + Uri.EscapeDataString(body ?? "")));
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Marks the rating as given before leaving the app, so later Great taps offer the invite
        /// instead.
        /// </summary>
        void YesAction_Tapped(object sender, EventArgs e)
        {
            _firebase.LogEvent("rating_great", "Great!");
            Config.RateAlreadyGiven = true;

            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                try
                {
                    // The store app scheme is tried first; if opening it throws, the web listing
                    // opens instead.
                    Device.OpenUri(new Uri("market://details?id=com.example.workoutapp"));
                }
                catch (Exception)
                {
                    Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.example.workoutapp&hl=en_IN"));
                }

            }
            else
            {
                try
                {
                    // The store app scheme is tried first on non-Android platforms, with a web
                    // fallback.
                    Device.OpenUri(new Uri("itms-apps://itunes.apple.com/app/id0000000000"));
                }
                catch (Exception)
                {
                    Device.OpenUri(new Uri("https://itunes.apple.com/us/app/workout-app/id0000000000?mt=8"));
                }
            }
        }
        void MayBeLater_Tapped(object sender, EventArgs e)
        {
            // Only records the choice; the prompt is shown again on a later qualifying day.
            _firebase.LogEvent("rating_maybe_later", "Great!");
        }
        /// <summary>
        /// Stops future rating requests from the Great path without opening the store.
        /// </summary>
        void AlreadyGiven_Tapped(object sender, EventArgs e)
        {
            _firebase.LogEvent("rating_already_given", "Great!");
            Config.RateAlreadyGiven = true;
        }
        /// <summary>
        /// Not awaited by the tap event; the history page is pushed without animation.
        /// </summary>
        private async void MoveonHistory_Tapped(object sender, EventArgs e)
        {
            await PagesFactory.PushAsync<HistoryPage>(false);
        }
        /// <summary>
        /// Maps a numeric index to its date label, giving an empty string for indexes missing from
        /// IndexToDateLabel.
        /// </summary>
        string _formatter(double d)
        {
            if (IndexToDateLabel.ContainsKey(d))
            {
                return IndexToDateLabel[d];
            }
            else
                return "";
        }
    }
}

/*
 * Fills the main page from the workout averages cached on the application object. When those
 * averages hold sets, it redraws the localized text and the chart. It then always starts a fresh
 * fetch.
 */
using System;


using SolmeVelWebApiSharedModel;
using Xamarin.Forms;

using Rg.Plugins.Popup.Services;
using SolmeVel.Layout;
using OxyPlot;
using OxyPlot.Series;

namespace SolmeVel
{
    public partial class MainPage : SolmeVelPage
    {
        // Shows the averages kept from the last fetch, then fetches them again.
        void LoadData() => FetchMainDataEx();

        private async void FetchMainDataEx()
        {
            try
            {
                // If workouts is null, reading Sets throws. The empty catch swallows that, and
                // workoutLogAverage keeps its previous value.
                GetUserWorkoutLogAverageResponse userlogAverageResponse = ((App)Xamarin.Forms.Application.Current).UserWorkoutContexts.workouts;

               if (userlogAverageResponse.Sets != null)
                {
                    this.workoutLogAverage = userlogAverageResponse;

                    SetLocalizeText();
                    SetChartData();
                }
                else
                {
                    // A cached response without sets clears the page's averages instead of drawing
                    // them.
                    this.workoutLogAverage = null;
                }
            }
            catch (Exception ex)
            { }
            finally
            {
                // This runs whether the cached read succeeded, found no sets or threw, so a new
                // fetch is always started.
                FetchMainData();
            }
        }
    }
}

/*
 * Declares what each platform implements for its store: whether a subscription is active or a plan
 * was bought, the labels of the two buy buttons, buying each plan, restoring purchases, and one
 * event per plan.
 */
using System;
using System.Threading.Tasks;

namespace SolmeVel.Dependencies
{
    // The phone's app store: the monthly and yearly subscriptions.
    public interface ISolmeVelSubcription
    {
        bool IsActiveSubscriptions();
        bool IsMonthlyAccessPuchased();
        bool IsYearlyAccessPuchased();
        Task<string> GetMonthlyButtonLabel();
        Task<string> GetYearlyButtonLabel();
        Task BuyMonthlyAccess();
        Task BuyYearlyAccess();
        void RestorePurchases();
        event Action OnMonthlyAccessPurchased;
        event Action OnYearlyAccessPurchased;
    }
}

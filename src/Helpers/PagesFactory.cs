using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms;

namespace SolmeVel.Helpers
{
    // Shows the app's pages on its root navigation stack: Application.Current.MainPage, the
    // NoAnimationNavigationPage whose root is MainTabbedPage (or the plain NavigationPage of the
    // login).
    //
    // Each page type has one instance per navigation stack, made on its first show and shown
    // again later: pages load their data in OnBeforeShow, which runs before every show. Showing a
    // page that is already on the stack goes back to it, and showing one of the tabs of the root
    // TabbedPage selects that tab, so no page is on screen twice (pages subscribe to messages in
    // their constructors).
    public static class PagesFactory
    {
        // The instances, per navigation stack; a new MainPage starts with none.
        static readonly ConditionalWeakTable<Page, Dictionary<Type, Page>> pagesByNavigation = new ConditionalWeakTable<Page, Dictionary<Type, Page>>();

        // The page whose Navigation is the app's stack: the root NavigationPage, or MainPage
        // itself when it is no NavigationPage. With includeModal, the NavigationPage shown modally
        // on top of it, if there is one.
        public static Page GetNavigation(bool includeModal = false)
        {
            var root = Application.Current?.MainPage;
            if (root == null)
                return null;
            if (includeModal && root.Navigation.ModalStack.LastOrDefault() is NavigationPage modal)
                return modal;
            return root;
        }

        // Shows the page of type T: after OnBeforeShow, it is pushed, or the stack goes back to it
        // when it is already there, or its tab is selected when it is a tab of the root.
        public static async Task PushAsync<T>(bool animated = true) where T : Page, new()
        {
            var navigation = GetNavigation();
            if (navigation == null)
                return;
            var stack = navigation.Navigation.NavigationStack;

            if (stack.FirstOrDefault() is TabbedPage tabs)
            {
                var tab = tabs.Children.FirstOrDefault(c => c is T || (c is NavigationPage n && n.RootPage is T));
                if (tab != null)
                {
                    var tabPage = (tab as NavigationPage)?.RootPage ?? tab;
                    // A tab not shown yet runs it as it is selected (MainTabbedPage), not twice.
                    if (tabs.CurrentPage == tab)
                        (tabPage as SolmeVelPage)?.OnBeforeShow();
                    if (stack.Count > 1)
                        await navigation.Navigation.PopToRootAsync(animated);
                    tabs.CurrentPage = tab;
                    (tabPage as SolmeVelPage)?.OnShow();
                    return;
                }
            }

            var pages = pagesByNavigation.GetOrCreateValue(navigation);
            if (!pages.TryGetValue(typeof(T), out var page))
            {
                page = new T();
                pages[typeof(T)] = page;
            }

            (page as SolmeVelPage)?.OnBeforeShow();
            if (stack.Contains(page))
                await PopTo(navigation, page, animated);
            else
                await navigation.Navigation.PushAsync(page, animated);
            (page as SolmeVelPage)?.OnShow();
        }

        // Goes back one page; on the root page it does nothing.
        public static async Task PopAsync(bool animated = true)
        {
            var navigation = GetNavigation();
            if (navigation != null && navigation.Navigation.NavigationStack.Count > 1)
                await navigation.Navigation.PopAsync(animated);
        }

        // Goes back to the root page.
        public static async Task PopToRootAsync(bool animated = true)
        {
            var navigation = GetNavigation();
            if (navigation != null && navigation.Navigation.NavigationStack.Count > 1)
                await navigation.Navigation.PopToRootAsync(animated);
        }

        // Goes back to the topmost page of type T on the stack, after its OnBeforeShow; without
        // one, goes back one page.
        public static async Task PopToPage<T>(bool animated = true) where T : Page
        {
            var navigation = GetNavigation();
            if (navigation == null)
                return;
            var target = navigation.Navigation.NavigationStack.LastOrDefault(p => p is T);
            (target as SolmeVelPage)?.OnBeforeShow();
            if (target == null)
                await PopAsync(animated);
            else
                await PopTo(navigation, target, animated);
        }

        // Stops the shell root, which a new MainPage replaces (Log out; App.ShowHome's chat home
        // for the dashboard), answering the app's messages: its pages, tabs and stacks with the
        // views in them, its modal pages and the pages made for its stack. They subscribe in their
        // constructors and never unsubscribe, and what keeps one of them (a connectivity handler)
        // keeps the shell.
        public static void Drop(Page root)
        {
            var elements = new Stack<Element>(root.Navigation.ModalStack.Prepend(root));
            if (pagesByNavigation.TryGetValue(root, out var pages))
                foreach (var page in pages.Values)
                    elements.Push(page);
            while (elements.Count > 0)
            {
                var element = elements.Pop();
                Unsubscribe(element);
                foreach (var child in ((IElementController)element).LogicalChildren)
                    elements.Push(child);
            }
        }

        // The messages the app's pages and views hear.
        static void Unsubscribe(object subscriber)
        {
            (subscriber as SolmeVelPage)?.HearBackground(false);
            MessagingCenter.Unsubscribe<LanguageChangeMessage>(subscriber, "LocalizeUpdated");
            MessagingCenter.Unsubscribe<FinishWorkoutMessage>(subscriber, "FinishWorkoutMessage");
            MessagingCenter.Unsubscribe<UpdatedWorkoutMessage>(subscriber, "UpdatedWorkoutMessage");
            MessagingCenter.Unsubscribe<SignupFinishMessage>(subscriber, "SignupFinishMessage");
            MessagingCenter.Unsubscribe<HomeOptionsMessage>(subscriber, "HomeOptionsMessage");
            MessagingCenter.Unsubscribe<UpdateMeMessage>(subscriber, "UpdateMeMessage");
            MessagingCenter.Unsubscribe<UpdateSettingsMessage>(subscriber, "UpdateSettingsMessage");
            MessagingCenter.Unsubscribe<ExerciseDeleteMessage>(subscriber, "ExerciseDeleteMessage");
            MessagingCenter.Unsubscribe<LoadChatMessage>(subscriber, "LoadChatMessage");
            MessagingCenter.Unsubscribe<UnLoadChatMessage>(subscriber, "UnLoadChatMessage");
            MessagingCenter.Unsubscribe<MuteUnmuteUserMessage>(subscriber, "MuteUnmuteUserMessage");
            MessagingCenter.Unsubscribe<SubscriptionModel>(subscriber, "SubscriptionPurchaseMessage");
            MessagingCenter.Unsubscribe<SubscriptionModel>(subscriber, "SubscriptionPurchaseIfNotExistMessage");
            MessagingCenter.Unsubscribe<SaveSetMessage>(subscriber, "SaveSetMessage");
            MessagingCenter.Unsubscribe<UpdateSetTitleMessage>(subscriber, "UpdateSetTitleMessage");
            MessagingCenter.Unsubscribe<OneRMChangedMessage>(subscriber, "OneRMChangedMessage");
            MessagingCenter.Unsubscribe<DeleteSetMessage>(subscriber, "DeleteSetMessage");
            MessagingCenter.Unsubscribe<CellUpdateMessage>(subscriber, "CellUpdateMessage");
            MessagingCenter.Unsubscribe<WeightRepsUpdatedMessage>(subscriber, "WeightRepsUpdatedMessage");
            MessagingCenter.Unsubscribe<AddSetMessage>(subscriber, "AddSetMessage");
        }

        // Removes the pages between target and the top, then pops to target.
        static async Task PopTo(Page navigation, Page target, bool animated)
        {
            var stack = navigation.Navigation.NavigationStack;
            if (stack.LastOrDefault() == target)
                return;
            var index = stack.ToList().IndexOf(target);
            foreach (var page in stack.Skip(index + 1).Take(stack.Count - index - 2).ToList())
                navigation.Navigation.RemovePage(page);
            await navigation.Navigation.PopAsync(animated);
        }
    }
}

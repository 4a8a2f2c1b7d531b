using System.Threading.Tasks;
using SolmeVel.Helpers;
using Xamarin.Forms;

namespace SolmeVel.UIServices.Navigation
{
    public static class ShellService
    {
        // Back to the app's home shell: the pages shown over it, modal ones included, are closed.
        public static async Task NavigateToShell()
        {
            var navigation = Application.Current.MainPage.Navigation;
            while (navigation.ModalStack.Count > 0)
                await navigation.PopModalAsync(false);
            await PagesFactory.PopToRootAsync(false);
        }
    }
}

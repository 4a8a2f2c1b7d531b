// A placeholder for MePage (area "Me") while its own files are kept out of the build, so
// that the routes to it can be taken. src/SolmeVel.csproj drops this file once the page is in.
using SolmeVel.Layout;

namespace SolmeVel.Screens.Me
{
    public class MePage : SolmeVelPage
    {
    }
}

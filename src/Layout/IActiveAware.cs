using System;

namespace SolmeVel.Layout
{
    // A page or view that knows whether it is the one shown (a tab's page, for example).
    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }
}

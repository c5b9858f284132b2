using System;
using Prism.Navigation;

namespace Core.FE.XAM.Prism.Events.Models
{
    /// <summary>A navigation that failed: what was asked for, with which parameters, and why it failed.</summary>
    public interface INavigationError
    {
        string NavigationUri { get; }

        INavigationParameters Parameters { get; }

        Exception Exception { get; }
    }
}

using System.Collections.Generic;

namespace Brimerix.UiCommon
{
    /// <summary>
    /// Lifecycle hooks of a screen.
    /// </summary>
    public interface IScreen
    {
        void onPause();
        void onResume();
        void OnLoad();
        void OnUnload();
        void NavigationParamsChanged(Dictionary<string, object> viewModelParams);
    }
}

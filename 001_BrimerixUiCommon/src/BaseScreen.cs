/*
 * WPF UserControl base for screens whose IScreen hooks (pause, resume, load, unload and new
 * navigation parameters) do nothing until a subclass overrides them; Context casts the current
 * Application to IContext and throws if it is not one.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Brimerix.UiCommon
{
    public class BaseScreen : UserControl, IScreen
    {
        public IContext Context => (IContext)System.Windows.Application.Current;

        public virtual void onPause()
        {
            
        }
        public virtual void onResume()
        {

        }
        public virtual void OnLoad()
        {

        }
        public virtual void OnUnload()
        {

        }
        public virtual void NavigationParamsChanged(Dictionary<string, object> viewModelParams)
        {

        }
    }
}

/*
 * Holds the string keys that installers use to pick specific components by name, such as the
 * lifecycle app service pipe and its creator.
 */
namespace Brimerix.WebPhoneClient.Di
{
    internal class ObjectNames
    {
        public const string LifeCycleAppService = "appservice.lifecycle";
        public const string LifeCycleAsyncPipe = "appservice.lifecycle.async";
        public const string StartBgTaskAppService = "appservice.startbgtask";
        public const string LifeCycleAppServiceCreator = "appservice.lifecycle.creator";
        public const string StartBgTaskAppServiceCreator = "appservice.startbgtask.creator";
    }
}

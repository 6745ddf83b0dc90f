// Stand-in for the native core's Focus Assist query (Brimerix.Swig.common, SWIG bindings of the
// C++ core), which reads Windows' active quiet-hours profile. There is no Focus Assist here: the
// profile is the one set in focus_assist_profile, NotSupported unless set.
namespace Brimerix.Swig.common
{
    public enum FocusAssistProfile
    {
        NotSupported = -2,
        Error = -1,
        Off = 0,
        PriorityOnly = 1,
        AlarmsOnly = 2
    }

    public static partial class Common
    {
        /// <summary>The machine's Focus Assist state, as Windows would report it.</summary>
        public static FocusAssistProfile focus_assist_profile { get; set; } = FocusAssistProfile.NotSupported;

        public static FocusAssistProfile getFocusAssistProfile()
        {
            return focus_assist_profile;
        }
    }
}

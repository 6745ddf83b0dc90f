// Stand-in for the maker's Brimerix.Win32 wrapper of kernel32's SetThreadExecutionState, which
// tells Windows that a thread needs the system or the display kept on. Like Windows, it keeps
// each thread's continuous state and returns the state it replaces.
using System;

namespace Brimerix.Win32
{
    public static class ThreadExecutionState
    {
        [Flags]
        public enum EXECUTION_STATE : uint
        {
            ES_SYSTEM_REQUIRED = 0x00000001,
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_AWAYMODE_REQUIRED = 0x00000040,
            ES_CONTINUOUS = 0x80000000
        }

        private const EXECUTION_STATE ValidFlags = EXECUTION_STATE.ES_SYSTEM_REQUIRED |
            EXECUTION_STATE.ES_DISPLAY_REQUIRED | EXECUTION_STATE.ES_AWAYMODE_REQUIRED | EXECUTION_STATE.ES_CONTINUOUS;

        /// <summary>A thread that never set a state has ES_CONTINUOUS alone.</summary>
        [ThreadStatic]
        private static EXECUTION_STATE? _state;

        /// <summary>
        /// With ES_CONTINUOUS the flags become the thread's state until the next such call;
        /// without it they only reset the idle timers. Returns the previous state, or null when the
        /// call fails (unknown flags).
        /// </summary>
        public static EXECUTION_STATE? SetThreadExecutionState(EXECUTION_STATE flags)
        {
            if ((flags & ~ValidFlags) != 0)
            {
                return null;
            }

            var previous = _state ?? EXECUTION_STATE.ES_CONTINUOUS;
            if ((flags & EXECUTION_STATE.ES_CONTINUOUS) != 0)
            {
                _state = flags;
            }
            return previous;
        }
    }
}

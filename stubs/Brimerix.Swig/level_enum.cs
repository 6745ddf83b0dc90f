// Stand-in for the native core's log level type (a SWIG-generated enum). The native logger's
// callers spell its levels in several ways; each spelling is an alias of one of the spdlog levels.
public enum level_enum
{
    trace = 0,
    Trace = trace,
    debug = 1,
    info = 2,
    Info = info,
    LEVEL_INFO = info,
    LL_INFO = info,
    L_INFO = info,
    warn = 3,
    Warn = warn,
    Warning = warn,
    warning = warn,
    LEVEL_WARN = warn,
    LL_WARNING = warn,
    L_WARNING = warn,
    error = 4,
    Error = error,
    ERROR = error,
    LEVEL_ERROR = error,
    LL_ERROR = error,
    L_ERROR = error,
    critical = 5,
    ALERT = critical,
    off = 6
}

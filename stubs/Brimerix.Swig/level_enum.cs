// Stand-in for the native core's log level type (a SWIG-generated enum), with the spdlog levels'
// values.
public enum level_enum
{
    Trace = 0,
    Debug = 1,
    Info = 2,
    Warning = 3,
    Error = 4,
    Critical = 5,
    Off = 6
}

namespace WebPhoneUniversalClient.Utils
{
    /// <summary>
    /// Command-line switches exchanged between the host and this app, plus the application id used
    /// when launching it. The values are matched as exact strings, so changing one means changing
    /// every launcher that passes it.
    /// </summary>
    public class CmdLineProtocol
    {
        /// <summary>
        /// Application id inside the package, used together with the package family name when the
        /// app is launched.
        /// </summary>
        public const string UWP_APP_ID = "App";

        /// <summary>
        /// If the app receives this command, it should exit silently.
        /// It is used when the app is launched from the command line
        /// by the host app after the original app window
        /// was closed.
        /// </summary>
        public const string COMMAND_QUIT = "/quit";

        /// <summary>
        /// If the app receives this command, it should display a launch error
        /// and then exit.
        /// </summary>
        public const string COMMAND_LAUNCHERROR = "/launch_error";

        /// <summary>
        /// If the app receives this command, the app is being preinstalled
        /// by the host installer. It should then quit.
        /// </summary>
        public const string COMMAND_PREINSTALL = "/preinstall";

        /// <summary>
        /// If the app receives this command, the app has been launched
        /// normally by the user, not by the host. It should immediately
        /// open the window and launch the APP.
        /// </summary>
        public const string COMMAND_NORMAL = "/normal";
    }
}

// Stand-in for the maker's MagicMove library (the file-transfer feature): the plugin interface
// that the transfer window drives, and the state types it exchanges with it.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MagicMove
{
    /// <summary>Log levels of the transfer feature; the host maps them to its own log.</summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warning,
        Error,
        Critical,
    }

    public enum PeerConnectionStatus
    {
        WAITING_FOR_USER_INPUT,
        CONNECTING,
        CONNECTED,
        DISCONNECTED,
        FAILED,
    }

    /// <summary>The front end's tabs that the transfer window can open.</summary>
    public enum UnisonTabs
    {
        Home,
        Gallery,
        Messages,
        Calls,
        Notifications,
    }

    /// <summary>Where the feature stands in its end-of-life cycle.</summary>
    public enum EOLStatus
    {
        Supported,
        EndOfLifeAnnounced,
        EndOfLife,
    }

    public class ConnectionStatus
    {
        public bool IsBluetoothConnected { get; set; }

        public bool IsInternetConnected { get; set; }

        public bool IsIos { get; set; }

        public PeerConnectionStatus PeerStatus { get; set; }
    }

    public class TransferStatus
    {
        public int TotalFiles { get; set; }

        public int FinishedFiles { get; set; }

        public int FailedFiles { get; set; }
    }

    public class SupportedExtensions
    {
        public string[] FeatureExtensions { get; set; }

        public string[] AppExtensions { get; set; }
    }

    public class ConnectionArgs : EventArgs
    {
        public ConnectionStatus Status { get; set; }
    }

    public class TransferArgs : EventArgs
    {
        public TransferStatus Status { get; set; }
    }

    /// <summary>
    /// What the transfer window needs from its host: the state and its changes as events, and the
    /// window's actions as methods.
    /// </summary>
    public interface IGalleryPlugin
    {
        event EventHandler<ConnectionArgs> ConnectionStatusChanged;

        event EventHandler<TransferArgs> TransferStatusChanged;

        event EventHandler<bool> DarkModeStateChanged;

        event EventHandler<string> WorkingFolderChanged;

        event EventHandler<int> NotifyFilesUpdated;

        event EventHandler StopWatchingFolder;

        event EventHandler<string> OpenPreviewImage;

        event EventHandler ClosePreviewImage;

        event EventHandler<string> UploadImage;

        event EventHandler EOLStatusChanged;

        bool IsDarkMode { get; }

        void LogFunction([CallerMemberName] string mtd = "", [CallerFilePath] string file = "");

        void Log(LogLevel level, string message, [CallerMemberName] string mtd = "", [CallerFilePath] string file = "");

        string GetWorkingFolder();

        TransferStatus GetTransferStatus();

        ConnectionStatus GetConnectionStatus();

        SupportedExtensions GetSupportedExtensions();

        void TransferFiles(string[] files);

        void OpenUnison(UnisonTabs tab);

        void CancelAllTransfers();

        void RefreshWebRTC();

        void SendAnalytics(string eventName, Dictionary<string, string> parameters);

        void NotifyUIOpened();

        void SetInternetStatus(bool connected);

        string GetFilePrefix();

        T GetSetting<T>(string key, T defaultValue);

        void SetSetting<T>(string key, T value);
    }
}

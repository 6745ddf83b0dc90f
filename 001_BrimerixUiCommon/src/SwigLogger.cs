/*
 * Implements ILoggerImpl by passing each level, tag and line to Common.scremote_log. LogPrivate
 * appends a personal value only when the logger was built with privateLogs true; otherwise that
 * value is replaced by a fixed redaction marker.
 */
using System;
using System.Diagnostics;

using Brimerix.Swig.common;

using Logger = Brimerix.UiCommon.Logger;

namespace Brimerix.UiCommon
{
    
    public class SwigLogger : ILoggerImpl, IDisposable
    {
        // //////////////////////////////////////////////////////////////
        // member functions
        // control lifetime
        bool _privateLogs;
        public SwigLogger(bool privateLogs)
        {
            _privateLogs = privateLogs;
        }

        // //////////////////////////////////////////////////////////////
        // ILoggerImpl
        public void Log(level_enum level, string tag, string line)
        {
            Common.scremote_log(level, tag, line); // raw function with Debugger dependency.
        }

        public void LogPrivate(level_enum level, string tag, string line, string pii)
        {
            Common.scremote_log(level, tag, line + PII(pii));
        }

        public string PII<T>(T pii)
        {
            if (!_privateLogs)
            {
                return "[redacted]";
            }
            // A null value yields null, which the string concatenation in LogPrivate treats as
            // empty text.
            return pii==null? null : pii.ToString();
        }

        public void Dispose()
        {

        }
    }
}

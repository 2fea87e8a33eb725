/*
 * Wraps a log4net ILog so that logging calls are harmless before logging is configured.
 * InitDefaultLog sets the global property "LogName" and configures log4net from the application's
 * XML configuration. It then creates the shared default wrapper, and it can succeed only once.
 * Reading DefaultLog first stores a wrapper around null, and after that InitDefaultLog throws.
 * With no inner logger every Is...Enabled property is false, every logging call returns without
 * effect, and Logger throws NotInitializedException. Otherwise each member passes its arguments
 * unchanged to the inner logger.
 */
using System;
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Util;

namespace Daldemex.WTN.Utility {
    public class Log : ILog {
        /// <summary>
        /// Null means logging is off; every member checks it first.
        /// </summary>
        private ILog _log;
        /// <summary>
        /// Set either by InitDefaultLog or by the first read of DefaultLog, whichever comes first.
        /// </summary>
        private static Log _defaultLog;

        /// <summary>
        /// Throws AlreadyInitializedException whenever _defaultLog is already set, even when it
        /// only holds the silent wrapper made by DefaultLog.
        /// </summary>
        public static void InitDefaultLog(string logfileName, string name = "root") {
            if (_defaultLog == null) {
                // Set before Configure so that a configuration referring to this property sees the
                // file name when its appenders are created.
                GlobalContext.Properties["LogName"] = logfileName;
                XmlConfigurator.Configure();
                // name defaults to "root"; the returned logger is wrapped, not exposed directly.
                _defaultLog = new Log(log4net.LogManager.GetLogger(name));
            } else {
                throw new AlreadyInitializedException();
            }
        }

        /// <summary>
        /// Never returns null. Before InitDefaultLog it creates and keeps a silent wrapper, which
        /// then also blocks later initialization.
        /// </summary>
        public static ILog DefaultLog {
            get {
                if (_defaultLog == null) {
                    _defaultLog = new Log(null);
                }

                return _defaultLog;
            }
        }

        /// <summary>
        /// Accepts null and then acts as a logger that discards everything.
        /// </summary>
        public Log(ILog log) {
            this._log = log;
        }

        #region ILogger Members

        /// <summary>
        /// Implemented explicitly, so these members are reachable only through an ILog reference
        /// such as DefaultLog.
        /// </summary>
        bool ILog.IsDebugEnabled {
            get {
                if (_log == null) return false;
                return _log.IsDebugEnabled;
            }
        }

        bool ILog.IsErrorEnabled {
            get {
                if (_log == null) return false;
                return _log.IsErrorEnabled;
            }
        }

        bool ILog.IsFatalEnabled {
            get {
                if (_log == null) return false;
                return _log.IsFatalEnabled;
            }
        }

        bool ILog.IsInfoEnabled {
            get {
                if (_log == null) return false;
                return _log.IsInfoEnabled;
            }
        }

        bool ILog.IsWarnEnabled {
            get {
                if (_log == null) return false;
                return _log.IsWarnEnabled;
            }
        }

        /// <summary>
        /// Unlike the other members, this one throws instead of quietly returning when there is no
        /// inner logger.
        /// </summary>
        public ILogger Logger {
            get {
                if (_log == null) {
                    throw new NotInitializedException();
                }
                return _log.Logger;
            }
        }

        #endregion

        #region ILog Members

        /// <summary>
        /// Messages and exceptions passed before a logger exists are discarded, not buffered for
        /// later.
        /// </summary>
        void ILog.Debug(object message, Exception exception) {
            if (_log == null) return;
            _log.Debug(message, exception);
        }

        void ILog.Debug(object message) {
            if (_log == null) return;
            _log.Debug(message);
        }

        /// <summary>
        /// No formatting happens in this class. The format string and arguments go straight to
        /// log4net, so with no logger the formatting is skipped as well.
        /// </summary>
        void ILog.DebugFormat(IFormatProvider provider, string format, params object[] args) {
            if (_log == null) return;
            _log.DebugFormat(provider, format, args);
        }

        void ILog.DebugFormat(string format, object arg0, object arg1, object arg2) {
            if (_log == null) return;
            _log.DebugFormat(format, arg0, arg1, arg2);
        }

        void ILog.DebugFormat(string format, object arg0, object arg1) {
            if (_log == null) return;
            _log.DebugFormat(format, arg0, arg1);
        }

        void ILog.DebugFormat(string format, object arg0) {
            if (_log == null) return;
            _log.DebugFormat(format, arg0);
        }

        /// <summary>
        /// The args array is passed through as it is, not copied or expanded.
        /// </summary>
        void ILog.DebugFormat(string format, params object[] args) {
            if (_log == null) return;
            _log.DebugFormat(format, args);
        }

        /// <summary>
        /// Error, Fatal, Info and Warn below follow the same pattern as Debug: a null check, then
        /// direct forwarding with the same argument list.
        /// </summary>
        void ILog.Error(object message, Exception exception) {
            if (_log == null) return;
            _log.Error(message, exception);
        }

        void ILog.Error(object message) {
            if (_log == null) return;
            _log.Error(message);
        }

        void ILog.ErrorFormat(IFormatProvider provider, string format, params object[] args) {
            if (_log == null) return;
            _log.ErrorFormat(provider, format, args);
        }

        void ILog.ErrorFormat(string format, object arg0, object arg1, object arg2) {
            if (_log == null) return;
            _log.ErrorFormat(format, arg0, arg1, arg2);
        }

        void ILog.ErrorFormat(string format, object arg0, object arg1) {
            if (_log == null) return;
            _log.ErrorFormat(format, arg0, arg1);
        }

        void ILog.ErrorFormat(string format, object arg0) {
            if (_log == null) return;
            _log.ErrorFormat(format, arg0);
        }

        void ILog.ErrorFormat(string format, params object[] args) {
            if (_log == null) return;
            _log.ErrorFormat(format, args);
        }

        /// <summary>
        /// Fatal calls are discarded like every other level when no logger exists; nothing is
        /// thrown.
        /// </summary>
        void ILog.Fatal(object message, Exception exception) {
            if (_log == null) return;
            _log.Fatal(message, exception);
        }

        void ILog.Fatal(object message) {
            if (_log == null) return;
            _log.Fatal(message);
        }

        void ILog.FatalFormat(IFormatProvider provider, string format, params object[] args) {
            if (_log == null) return;
            _log.FatalFormat(provider, format, args);
        }

        void ILog.FatalFormat(string format, object arg0, object arg1, object arg2) {
            if (_log == null) return;
            _log.FatalFormat(format, arg0, arg1, arg2);
        }

        void ILog.FatalFormat(string format, object arg0, object arg1) {
            if (_log == null) return;
            _log.FatalFormat(format, arg0, arg1);
        }

        void ILog.FatalFormat(string format, object arg0) {
            if (_log == null) return;
            _log.FatalFormat(format, arg0);
        }

        void ILog.FatalFormat(string format, params object[] args) {
            if (_log == null) return;
            _log.FatalFormat(format, args);
        }

        /// <summary>
        /// Info messages take the same path; whether they are written depends on the inner logger's
        /// configured level.
        /// </summary>
        void ILog.Info(object message, Exception exception) {
            if (_log == null) return;
            _log.Info(message, exception);
        }

        void ILog.Info(object message) {
            if (_log == null) return;
            _log.Info(message);
        }

        void ILog.InfoFormat(IFormatProvider provider, string format, params object[] args) {
            if (_log == null) return;
            _log.InfoFormat(provider, format, args);
        }

        void ILog.InfoFormat(string format, object arg0, object arg1, object arg2) {
            if (_log == null) return;
            _log.InfoFormat(format, arg0, arg1, arg2);
        }

        void ILog.InfoFormat(string format, object arg0, object arg1) {
            if (_log == null) return;
            _log.InfoFormat(format, arg0, arg1);
        }

        void ILog.InfoFormat(string format, object arg0) {
            if (_log == null) return;
            _log.InfoFormat(format, arg0);
        }

        void ILog.InfoFormat(string format, params object[] args) {
            if (_log == null) return;
            _log.InfoFormat(format, args);
        }

        /// <summary>
        /// Warn overloads mirror the others, and the params variant at the end passes its array
        /// through unchanged.
        /// </summary>
        void ILog.Warn(object message, Exception exception) {
            if (_log == null) return;
            _log.Warn(message, exception);
        }

        void ILog.Warn(object message) {
            if (_log == null) return;
            _log.Warn(message);
        }

        void ILog.WarnFormat(IFormatProvider provider, string format, params object[] args) {
            if (_log == null) return;
            _log.WarnFormat(provider, format, args);
        }

        void ILog.WarnFormat(string format, object arg0, object arg1, object arg2) {
            if (_log == null) return;
            _log.WarnFormat(format, arg0, arg1, arg2);
        }

        void ILog.WarnFormat(string format, object arg0, object arg1) {
            if (_log == null) return;
            _log.WarnFormat(format, arg0, arg1);
        }

        void ILog.WarnFormat(string format, object arg0) {
            if (_log == null) return;
            _log.WarnFormat(format, arg0);
        }

        void ILog.WarnFormat(string format, params object[] args) {
            if (_log == null) return;
            _log.WarnFormat(format, args);
        }
        #endregion
    }
}

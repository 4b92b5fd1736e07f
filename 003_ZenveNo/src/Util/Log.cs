/*
 * Wraps one message with the time it was created. The constructor stamps DateTime.Now and writes
 * the text once at Info level, and ToString renders it as "[HH:mm:ss] message".
 */
using System;
using ReactiveUI;

namespace ZenveNo.Util {
    public class Log : ReactiveObject {

        private string dateTime {
            get {
                // HH is the 24-hour clock, so 13:05:09 prints as 13:05:09.
                return _dateTime.ToString("HH:mm:ss");
            }
        }

        public DateTime _dateTime { get; set; }
        public string message { get; set; }

        private NLog.Logger AccountLogger = NLog.LogManager.GetLogger("ALL");

        public Log(string msg, NLog.Logger AccountLogger) {
            this.message = msg;
            this._dateTime = DateTime.Now;
            // When the caller passes a null logger, the message goes to the "ALL" logger created
            // in the field initializer.
            if (AccountLogger != null) {
                AccountLogger.Info(msg);
            }
            else {
                this.AccountLogger.Info(msg);
            }
        }

        public override string ToString() {
            return "[" + dateTime + "] " + message;
        }
    }
}

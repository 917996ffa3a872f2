/*
 * Writes log messages to the Windows event log and, when a file name is set, to a text file, all
 * through one shared instance reached by the static Log overloads. Each overload appends an
 * optional exception to the message and forwards to LogTo. LogTo drops messages without "REX" when
 * onlyREX is set, sends severe levels to the event log, and then appends a formatted line to the
 * file if the level passes the threshold. Set chooses source, file, format and level. Without Set,
 * the source falls back to the assembly name and no file is written.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Collections.Generic;

using Autodesk.REX.Framework;

namespace REX.Common
{
    class REXLogger
    {
        /// <summary>
        /// Passed as the event log category number: NORMAL is 0 and CRITICAL is 1. A CRITICAL level
        /// always forces the CRITICAL category.
        /// </summary>
        public enum LogCategory
        {
            NORMAL = 0000,
            CRITICAL = 0001
        }
        /// <summary>
        /// Lower values are more severe, and LogTo relies on this order. With LogLevel ERROR,
        /// CRITICAL and ERROR reach the file, while WARNING to DEBUG are dropped, provided any
        /// event log write succeeded.
        /// </summary>
        public enum Level
        {
            OFF,
            CRITICAL,
            ERROR,
            WARNING,
            NOTICE,
            LOG,
            DEBUG

        }

        /// <summary>
        /// State of the shared instance; created turns true only after Init has run on the new
        /// instance.
        /// </summary>
        private static REXLogger instance = null;
        private static bool created = false;

        /// <summary>
        /// Threshold for file output. It is also the level used by the Log overloads that take no
        /// level, so those messages always pass the filter.
        /// </summary>
        public Level LogLevel
        {
            get { return lev; }
            set { lev = value; }
        }

        /// <summary>
        /// Template for file lines: {date}, {time}, {level} and {message} are replaced on each
        /// write, and any other text is kept as is.
        /// </summary>
        public String Format
        {
            get { return fmt; }
            set { fmt = value; }
        }

        /// <summary>
        /// Resets the level to ERROR, the tag map and the format. It leaves fileRef and srcName
        /// alone, so a file name from an earlier Set survives a later Set(src).
        /// </summary>
        public void Init()
        {
            LogLevel = Level.ERROR;
            levMap = new Dictionary<Level, string>();
            levMap[Level.DEBUG] = "[D]";
            levMap[Level.LOG] = "[L]";
            levMap[Level.NOTICE] = "[N]";
            levMap[Level.WARNING] = "[W]";
            levMap[Level.ERROR] = "[E]";
            levMap[Level.CRITICAL] = "[C]";
            Format = "{date} {time} - {level} - {message}";

        }


        /// <summary>
        /// Creates and initialises the instance on the first call; later calls return the same
        /// object.
        /// </summary>
        public static REXLogger GetInstance()
        {
            if (!created)
            {
                instance = new REXLogger();
                instance.Init();
                created = true;
            }
            return instance;
        }

        /// <summary>
        /// Init runs first in every Set overload, so the values assigned after it are not
        /// overwritten by the defaults.
        /// </summary>
        public static void Set(String src)
        {
            GetInstance().Init();
            GetInstance().setSource(src);
        }

        public static void Set(String src, String filename)
        {
            GetInstance().Init();
            GetInstance().fileRef = filename;
            GetInstance().setSource(src);
        }

        public static void Set(String src, String filename, String format)
        {
            GetInstance().Init();
            GetInstance().fileRef = filename;
            GetInstance().Format = format;
            GetInstance().setSource(src);
        }

        public static void Set(String src, String filename, String format, Level level)
        {
            GetInstance().Init();
            GetInstance().fileRef = filename;
            GetInstance().Format = format;
            GetInstance().LogLevel = level;
            GetInstance().setSource(src);
        }

        /// <summary>
        /// Joins the message and the stack trace with "; StackTrace: ". ex must not be null.
        /// </summary>
        public static String FormatException(Exception ex)
        {
            return ex.Message + "; StackTrace: " + ex.StackTrace;
        }

        /// <summary>
        /// Logs at the current LogLevel, so for example with the default ERROR the message goes
        /// both to the event log as an Error entry and to the file.
        /// </summary>
        public static void Log(String msg)
        {
            GetInstance().LogTo(msg);
        }

        /// <summary>
        /// With onlyREX set, only messages containing "REX" (case-sensitive) are logged.
        /// </summary>
        public static void Log(String msg, bool onlyREX)
        {
            GetInstance().LogTo(msg, onlyREX);
        }

        public static void Log(String msg, Exception ex)
        {
            GetInstance().LogTo(msg + ": " + FormatException(ex));
        }

        public static void Log(String msg, Exception ex, bool onlyREX)
        {
            GetInstance().LogTo(msg + ": " + FormatException(ex), onlyREX);
        }

        /// REXLogger.Log(REXLogger.Level.DEBUG, "Debug message");  
        public static void Log(Level l, String msg)
        {
            GetInstance().LogTo(l, msg, LogCategory.NORMAL);
        }

        public static void Log(Level l, String msg, bool onlyREX)
        {
            GetInstance().LogTo(l, msg, LogCategory.NORMAL, onlyREX);
        }
        /// REXLogger.Log(REXLogger.Level.CRITICAL, "Critical message for Event Log Service", REXLogger.LogCategory.CRITICAL);  
        public static void Log(Level l, String msg, LogCategory cat)
        {
            GetInstance().LogTo(l, msg, cat);
        }
        public static void Log(Level l, String msg, LogCategory cat, bool onlyREX)
        {
            GetInstance().LogTo(l, msg, cat, onlyREX);
        }
        /// REXLogger.Log(REXLogger.Level.ERROR, "Error message", myException); 
        public static void Log(Level l, String msg, Exception ex)
        {
            GetInstance().LogTo(l, msg + ": " + FormatException(ex), LogCategory.NORMAL);
        }

        public static void Log(Level l, String msg, Exception ex, bool onlyREX)
        {
            GetInstance().LogTo(l, msg + ": " + FormatException(ex), LogCategory.NORMAL, onlyREX);
        }

        // REXLogger.Log(REXLogger.Level.CRITICAL, "Error message", myException, REXLogger.LogCategory.CRITICAL);  
        public static void Log(Level l, String msg, Exception ex, LogCategory cat)
        {
            GetInstance().LogTo(l, msg + ": " + FormatException(ex), cat);
        }

        public static void Log(Level l, String msg, Exception ex, LogCategory cat, bool onlyREX)
        {
            GetInstance().LogTo(l, msg + ": " + FormatException(ex), cat, onlyREX);
        }

        /// <summary>
        /// LOG_NAME is the event log that entries go to, and LOG_REX is the source every entry is
        /// written under.
        /// </summary>
        public const String LOG_NAME = "Autodesk REX";
        public const String LOG_REX = "AREX";
        public const String LOG_REVIT = "Revit";
        public const String LOG_ENGINE = "Engine";

        protected void LogTo(Level l, String msg, LogCategory cat)
        {
            LogTo(l, msg, cat, false);
        }

        protected void LogTo(Level l, String msg, LogCategory cat, bool onlyREX)
        {
            // A null message is not filtered out here.
            if (onlyREX && msg != null && !msg.Contains("REX"))
                return;

            // Falls back to "AREX." plus the executing assembly name when no source was set.
            if (srcName == "")
            {
                setSource("");
            }

            try
            {
                bool written = true;

                // Levels whose value is at most NOTICE go to the event log first.
                if (l <= Level.NOTICE)
                {
                    written = LogToEventLog(l, msg, cat, onlyREX);
                }

                // If the event log write failed, the threshold is ignored and the message still
                // reaches the file.
                if (written && l > LogLevel)
                {
                    return;
                }
                if (fileRef != "")
                {
                    // With the default format and level ERROR, a line reads as the short date and
                    // time, then " - [E] - " and the message.
                    String line = Format;
                    String date = DateTime.Now.ToShortDateString(), time = DateTime.Now.ToShortTimeString();
                    line = line.Replace("{date}", date);
                    line = line.Replace("{time}", time);
                    line = line.Replace("{level}", levMap[l]);
                    line = line.Replace("{message}", msg);
                    // The file is opened and closed for each message.
                    StreamWriter file = null;
                    if (!File.Exists(fileRef))
                    {
                        file = File.CreateText(fileRef);
                    }
                    else
                    {
                        file = File.AppendText(fileRef);
                    }
                    file.WriteLine(line);
                    file.Close();
                }
            }
            catch (Exception)
            {
                // Any failure while writing the file becomes a generic ERROR event log entry; the
                // original message is not included.
                LogToEventLog(Level.ERROR, "Write error to log file", LogCategory.NORMAL, false);
            }

        }

        protected bool LogToEventLog(Level l, String message, LogCategory cat)
        {
            return LogToEventLog(l, message, cat, false);
        }

        /// <summary>
        /// Returns true when the entry was written, and false when the onlyREX filter rejects the
        /// message or any exception occurs.
        /// </summary>
        protected bool LogToEventLog(Level l, String message, LogCategory cat, bool onlyREX)
        {
            if (onlyREX && message != null && !message.Contains("REX"))
                return false;

            try
            {
                EventLog logrex = new EventLog();
                System.Diagnostics.EventLogEntryType type = EventLogEntryType.Information;
                LogCategory thiscat = cat;
                // The event source is created only when both the log and the source are missing.
                // The log then overwrites entries older than one day when it is full.
                if (!EventLog.Exists(LOG_NAME) && !EventLog.SourceExists(srcName))
                {
                    EventSourceCreationData logCreationData = new EventSourceCreationData(srcName, LOG_NAME);
                    EventLog.CreateEventSource(logCreationData);
                    logrex.Log = LOG_NAME;
                    logrex.ModifyOverflowPolicy(OverflowAction.OverwriteOlder, 1);
                }
                // Entries always use the LOG_REX source. srcName appears only at the start of the
                // text, for example "AREX.Engine - message".
                logrex.Source = LOG_REX;
                logrex.Log = LOG_NAME;
                // WARNING maps to Warning; ERROR and CRITICAL map to Error; NOTICE and all other
                // levels map to Information.
                switch (l)
                {
                    case Level.WARNING:
                        type = EventLogEntryType.Warning;
                        break;
                    case Level.NOTICE:
                        type = EventLogEntryType.Information;
                        break;
                    case Level.ERROR:
                        type = EventLogEntryType.Error;
                        break;
                    case Level.CRITICAL:
                        type = EventLogEntryType.Error;
                        thiscat = LogCategory.CRITICAL;
                        break;
                    default:
                        type = EventLogEntryType.Information;
                        break;

                }
                logrex.WriteEntry(srcName + " - " + message, type, 0000, (short)thiscat);
                logrex.Close();

                // A missing MonitorAllExceptions registry value is created as 0. An Int32 value of
                // 1 shows the dialog for every entry, and CRITICAL entries always show it.
                bool monitor = false;
                if (REXEnvironment.Current != null)
                {
                    Object regData = REXEnvironment.Current.GetRegistryData("MonitorAllExceptions");
                    if (regData == null)
                    {
                        REXEnvironment.Current.SetRegistryData("MonitorAllExceptions", 0);
                    }
                    else if (regData is Int32)
                    {
                        monitor = (Int32)regData == 1;
                    }
                }

                if (monitor || l == Level.CRITICAL)
                {
                    REXEnvironment.ShowLogDialog(message);
                }


                return true;
            }
            catch
            {
                // Any exception here, including one from creating the source or from the dialog,
                // makes LogTo write the message to the file regardless of level.
                return false;
            }
        }

        public REXLogger()
        {

        }

        /// <summary>
        /// For example, "Engine" becomes "AREX.Engine".
        /// </summary>
        private void setSource(String src)
        {
            if (src == "")
            {
                src = Assembly.GetExecutingAssembly().GetName().Name;
            }
            srcName = "AREX." + src;

        }

        /// <summary>
        /// An empty fileRef turns off file output.
        /// </summary>
        private String fileRef = "";
        private Level lev;
        private String fmt;
        private String srcName = "";
        private Dictionary<Level, String> levMap;

        /// <summary>
        /// Uses the current level, so the threshold check in LogTo never drops these messages.
        /// </summary>
        private void LogTo(String msg)
        {
            LogTo(lev, msg, LogCategory.NORMAL);
        }
        private void LogTo(String msg, bool onlyREX)
        {
            LogTo(lev, msg, LogCategory.NORMAL, onlyREX);
        }
    }
}

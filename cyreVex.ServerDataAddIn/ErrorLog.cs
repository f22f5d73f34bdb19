using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Configuration;
using cyreVex.ExceptionHandler;

namespace cyreVex.ServerDataAddIn
    {
    /// <summary>
    /// Class ErrorLog
    /// </summary>
    public class ErrorLog
        {
        /// <summary>
        /// The s writer
        /// </summary>
        private static StreamWriter sWriter;

        /// <summary>
        /// Gets the log file path.
        /// </summary>
        /// <param name="app">if set to <c>true</c> [app].</param>
        /// <returns>System.String.</returns>
        public static string getLogFilePath(bool app)
            {
            string mStrLogPath = string.Empty;
            string tmpLoc = string.Empty;
            string strPath = string.Empty;
            string fileDateFormat = "ddMMMyyyy";
            // Any failure while building the path or creating the folder or file returns an empty
            // string. AddLogEntry then skips the file options; the event-log-only option 3 still runs.
            try
                {
                tmpLoc = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // A missing ApplicationLogFilePath setting makes ToString throw here, and the
                // catch below turns that into an empty return.
                strPath = tmpLoc + @"\Visio Add-In for System Center\" +
                          ConfigurationManager.AppSettings["ApplicationLogFilePath"].ToString();

                if (!Directory.Exists(strPath))
                    Directory.CreateDirectory(strPath);

                // One file per calendar day. The name has a two-digit day, a culture-dependent
                // month abbreviation and a four-digit year, followed by "-CyreVexException.log".
                mStrLogPath = strPath + "\\" + DateTime.Now.ToString(fileDateFormat) + "-CyreVexException.log";
                if (!File.Exists(mStrLogPath)) createLogFile(mStrLogPath);
                return mStrLogPath;
                }
            catch (Exception)
                {
                }
            return mStrLogPath;
            }

        /// <summary>
        /// Writes the S to log file.
        /// </summary>
        /// <param name="pathName">pathName.</param>
        /// <param name="exception">The error.</param>
        private static void writeErrorInLogFile(string pathName, System.Exception exception)
            {
            // Each field sits on its own line. The dashed separator is written only when a stack
            // trace exists.
            var sb = new StringBuilder();
            try
                {
                // Append mode adds each entry to the end of the day's file. The writer is reopened
                // on every call.
                sWriter = new StreamWriter(pathName, true);
                if (exception.Source != null)
                    {
                    sb.Append("Error Source      : " + exception.Source.ToString().Trim());
                    }
                if (exception.TargetSite != null)
                    {
                    sb.Append("\nError Method     : " + exception.TargetSite.Name.ToString());
                    }
                sb.Append("\nError Date        : " + DateTime.Now.ToShortDateString());
                sb.Append("\nError Time        : " + DateTime.Now.ToLongTimeString());
                if (exception.Message != null)
                    {
                    sb.Append("\nError Message     : " + exception.Message.ToString().Trim());
                    }
                if (exception.StackTrace != null)
                    {
                    sb.Append("\nError Stack Trace : " + exception.StackTrace.ToString().Trim() + "\n ---------");
                    }
                sWriter.WriteLine(sb.ToString());
                }
            catch
                {
                }
            finally
                {
                // Flush and Close run in finally so the file handle is released even when building
                // the entry fails. A writer that could not be opened is null, so there is nothing
                // to release; the closed writer is dropped so the next call does not flush it.
                if (sWriter != null)
                    {
                    sWriter.Flush();
                    sWriter.Close();
                    sWriter = null;
                    }
                }
            }

        /// <summary>
        /// Writes the S to log file.
        /// </summary>
        /// <param name="pathName">pathName.</param>
        /// <param name="exception">The error.</param>
        private static void writeErrorInLogFile(string pathName, vaCustomException exception)
            {
            // Same layout as the System.Exception overload, so entries from both kinds read alike
            // in one file.
            var sb = new StringBuilder();
            try
                {
                sWriter = new StreamWriter(pathName, true);
                if (exception.Source != null)
                    {
                    sb.Append("Error Source      : " + exception.Source.ToString().Trim());
                    }
                if (exception.TargetSite != null)
                    {
                    sb.Append("\nError Method     : " + exception.TargetSite.Name.ToString());
                    }
                sb.Append("\nError Date        : " + DateTime.Now.ToShortDateString());
                sb.Append("\nError Time        : " + DateTime.Now.ToLongTimeString());
                if (exception.Message != null)
                    {
                    sb.Append("\nError Message     : " + exception.Message.ToString().Trim());
                    }
                if (exception.StackTrace != null)
                    {
                    sb.Append("\nError Stack Trace : " + exception.StackTrace.ToString().Trim() + "\n ---------");
                    }
                sWriter.WriteLine(sb.ToString());
                }
            catch
                {
                }
            finally
                {
                if (sWriter != null)
                    {
                    sWriter.Flush();
                    sWriter.Close();
                    sWriter = null;
                    }
                }
            }

        /// <summary>
        /// Adds the log entry.
        /// </summary>
        /// <param name="err">The err.</param>
        /// <param name="logOption">The log option.</param>
        /// <param name="app"> </param>
        public static void AddLogEntry(System.Exception err, int logOption, bool app)
            {
            string mStrLogPath = getLogFilePath(app);
            try
                {
                if (mStrLogPath != string.Empty || logOption == 3)
                    {
                    // This creates the file again if it was removed after getLogFilePath returned.
                    if (mStrLogPath != string.Empty && !File.Exists(mStrLogPath)) createLogFile(mStrLogPath);
                    // logOption 1 writes to the file only. Option 2 writes to the file and the
                    // event log. Option 3 writes to the event log only. Any other value writes
                    // nothing, though the day's file has already been created.
                    switch (logOption)
                        {
                        case 1:
                            {
                            writeErrorInLogFile(mStrLogPath, err);
                            break;
                            }
                        case 2:
                            {
                            writeErrorInLogFile(mStrLogPath, err);
                            // err.ToString() carries the exception type, message and stack trace.
                            // Option 3 sends only the message.
                            writetoEventLog("Visio Add-in for System Center", err.ToString());
                            break;
                            }
                        case 3:
                            {
                            writetoEventLog("Visio Add-in for System Center", err.Message);
                            break;
                            }
                        }
                    }
                }
            catch (Exception error)
                {
                // Only failures that escape the writers arrive here, such as createLogFile
                // failing. The writers swallow their own errors.
                DisplayErrorMessage(error);
                }
            }


        /// <summary>
        /// Adds the log entry.
        /// </summary>
        /// <param name="vaCustomErr">The err.</param>
        /// <param name="logOption">The log option.</param>
        /// <param name="app"> </param>
        public static void AddLogEntry(vaCustomException vaCustomErr, int logOption, bool app)
            {
            string mStrLogPath = getLogFilePath(app);
            try
                {
                if (mStrLogPath != string.Empty || logOption == 3)
                    {
                    if (mStrLogPath != string.Empty && !File.Exists(mStrLogPath)) createLogFile(mStrLogPath);
                    switch (logOption)
                        {
                        case 1:
                            {
                            writeErrorInLogFile(mStrLogPath, vaCustomErr);
                            break;
                            }
                        case 2:
                            {
                            writeErrorInLogFile(mStrLogPath, vaCustomErr);
                            // The custom exception supplies its own CustomErrorDetails and
                            // CustomMessage texts for the event log.
                            writetoEventLog("Visio Add-in for System Center", vaCustomErr.CustomErrorDetails);
                            break;
                            }
                        case 3:
                            {
                            writetoEventLog("Visio Add-in for System Center", vaCustomErr.CustomMessage);
                            break;
                            }
                        }
                    }
                }
            catch (Exception error)
                {
                DisplayErrorMessage(error);
                }
            }

        /// <summary>
        /// Adds the log entry with a log option given as vaLogLocationEnum or MessageType.
        /// </summary>
        public static void AddLogEntry(System.Exception err, Enum logOption, bool app)
            {
            AddLogEntry(err, Convert.ToInt32(logOption), app);
            }

        public static void AddLogEntry(vaCustomException vaCustomErr, Enum logOption, bool app)
            {
            AddLogEntry(vaCustomErr, Convert.ToInt32(logOption), app);
            }

        /// <summary>
        /// Writetoes the event log.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="error">The error.</param>
        private static void writetoEventLog(string source, string error)
            {
            try
                {
                // SourceExists and CreateEventSource can throw when the process lacks
                // administrative rights. The empty catch below then drops the event-log write
                // without any notice.
                if (!EventLog.SourceExists(source))
                    {
                    EventLog.CreateEventSource(source, "Application");
                    }
                EventLog.WriteEntry(source, error);
                }
            catch
                {
                }
            }

        /// <summary>
        /// Creates the log file.
        /// </summary>
        /// <param name="pathName">Name of the path.</param>
        private static void createLogFile(string pathName)
            {
            // OpenOrCreate creates an empty file without truncating one that already exists. The
            // stream is closed at once because only the file's existence is needed.
            using (var filestream = new FileStream(pathName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                filestream.Close();
                }
            }

        /// <summary>
        /// Displays the error message.
        /// </summary>
        /// <param name="err">The err.</param>
        public static void DisplayErrorMessage(Exception err)
            {
            // Only the message is shown; the stack trace is not included in the dialog.
            MessageBox.Show(err.Message, @"Visio Add-In for System Center", MessageBoxButtons.OK,
                MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }
    }

#region NAMESPACES


using System;
using System.IO;
using System.Diagnostics;
using System.Text;

#endregion


namespace cyreVex.ExceptionHandler
{
    /// <summary>
    /// Creates, raises and logs exceptions.
    /// </summary>
    public class vaCustomException : System.ApplicationException
    {
		#region Members

        private Exception ExceptionObj;
        private bool IsBusinessValidation;
        private string ErrorMessage = string.Empty;
        private vaCallStackTracer CallTrace = new vaCallStackTracer();

		#endregion

		#region Contructor

        public vaCustomException(Exception exception, string className, string methodName, string errorMsg)
            : base(errorMsg.Length == 0 ? exception.Message : errorMsg, exception)
        {
            IsBusinessValidation = false;
            ExceptionObj = exception;
            // With an empty errorMsg this gives "Error Ocurred:- -" followed by the inner message.
            ErrorMessage = "Error Ocurred:- " + errorMsg + "-" + ExceptionObj.Message;

            CallTrace.Add(className, methodName);

        }

        public vaCustomException(Exception exception, string className, string methodName)
            : base(exception.Message, exception)
        {
            IsBusinessValidation = false;
            ExceptionObj = exception;
            ErrorMessage = "Error Ocurred:- " + ExceptionObj.Message + ", Please contact Admin for further details";

            CallTrace.Add(className, methodName);

        }

        public vaCustomException(string customMessage)
            : base(customMessage)
        {
            // Only this constructor sets the business flag, and it has no inner exception or trace
            // entry, so ExceptionSource is empty.
            IsBusinessValidation = true;
            ErrorMessage = customMessage;
        }

		#endregion


        #region Properties

        /// <summary>
        /// Gets the user/processing/messages added in the actual exception.
        /// </summary>
        /// <value></value>
        public string CustomMessage
        {
            get { return ErrorMessage; }
        }

        /// <summary>
        /// Indicates whether the exception is through the user's ignorance
        /// or a system exception.
        /// </summary>
        /// <value></value>
        public bool BusinessValidation
        {
            get { return IsBusinessValidation; }
        }

        /// <summary>
        /// Gets the Custom error details.
        /// </summary>
        /// <value>Error details formatted to string.</value>
        public string CustomErrorDetails
        {
            get { return GetFormatedErrorDetails(); }
        }

        /// <summary>
        /// Gets the exception source
        /// </summary>
        /// <value>The source at which the exception was genearated.</value>
        public string ExceptionSource
        {
            get
            {
                if (ExceptionObj != null)
                {
                    // Source may be null on an exception that was never thrown, and ToString would
                    // then throw.
                    return ExceptionObj.Source.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

		#endregion


        /// <summary>
        /// Formats the exceptions and the call trace details to a string.
        /// </summary>
        /// <returns>Exception details as a formatted string.</returns>
        private string GetFormatedErrorDetails()
        {
            //
            // Start building up our error message so we'll have something meaningful to put in the event log.
            //

            StringBuilder sbError = new StringBuilder();

            // The timestamp is taken each time the details are read, not when the exception was
            // created, so CustomErrorDetails and the log can differ.
            DateTime currentTime = DateTime.Now;

            sbError.AppendLine(currentTime.ToString("dd/MMM/yyyy") + " " + currentTime.ToLongTimeString() + " - Exception occurred");

            sbError.AppendLine("Description: " + ErrorMessage);


            if (ExceptionObj != null)
            {
                sbError.AppendLine("Exception Message: " + ExceptionObj.Message);

                // With an inner exception, its full ToString, including its stack trace, is logged
                // in place of the message alone.
                if (ExceptionObj.InnerException != null)
                {
                    sbError.AppendLine("Source: " + ExceptionObj.Source.ToString());
                    sbError.AppendLine("Original Exception Message: " + ExceptionObj.InnerException.ToString());
                }
                else if (ExceptionObj.Message != null)
                {
                    sbError.AppendLine("Original Exception Message: " + ExceptionObj.Message);
                }
            }


            sbError.Append(CallTrace.GetTrace);

            return sbError.ToString();
        }

        /// <summary>
        /// Writes the exception details to the log file.
        /// </summary>
        /// <param name="LogFilePath">Log directory path.</param>
        /// <param name="IsFileLogRequired">Boolean value to indicate whether flie logging is required.</param>
        /// <param name="IsEventLogRequired">Boolean value to indicate whether Event Logging is required.</param>
        public void WriteToLog(string LogFilePath, bool IsFileLogRequired, bool IsEventLogRequired)
        {
            string strError = GetFormatedErrorDetails();
            string strFileSuffix = "ddMMMyyyy";

            if (IsFileLogRequired)
            {
                // LogFilePath is taken as relative to the application base directory and is simply
                // appended, so it should carry no leading separator.
                LogFilePath = AppDomain.CurrentDomain.BaseDirectory + LogFilePath;

                if (!Directory.Exists(LogFilePath))
                {
                    Directory.CreateDirectory(LogFilePath);
                }

                //
                // Create the log file with the given naming convention.
                //

                string fileName = LogFilePath + "\\" + DateTime.Now.ToString(strFileSuffix) + "-CyreVexException.log";

                // If WriteLine throws, Close is skipped and the file handle stays open until it is
                // finalized.
                TextWriter tw = File.AppendText(fileName);
                tw.WriteLine(strError);
                tw.Close();
            }

            if (IsEventLogRequired)
            {
                //
                // Now write an entry to the event log
                //
                EventLog.WriteEntry("Visio AddIn", strError, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Stores the function hierarchy through which the exception was generated.
        /// </summary>
        /// <param name="className">Class name.</param>
        /// <param name="methodName">Method name.</param>
        public void AddTrace(string className, string methodName)
        {
            CallTrace.Add(className, methodName);
        }
    }
}

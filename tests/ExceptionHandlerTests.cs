/*
 * Checks the custom exception types. vaCustomException wraps a thrown exception with a call trace
 * and builds its message and details. WriteToLog writes to a dated file under the application's
 * base folder. vaCustomSoapException carries a business or system exception out through
 * RaiseException and back in through HandleSoapException.
 */
using System;
using System.IO;
using cyreVex.ExceptionHandler;
using Xunit;

namespace cyreVex.Tests
{
    public class ExceptionHandlerTests
    {
        /// <summary>
        /// Throws and catches a real exception, so the wrapper receives one that was actually
        /// thrown. It then adds a second trace step; the details list the steps in the order added,
        /// Svc -&gt; Save before Page -&gt; Click.
        /// </summary>
        static vaCustomException Raised()
        {
            try
            {
                throw new InvalidOperationException("disk offline");
            }
            catch (Exception ex)
            {
                vaCustomException custom = new vaCustomException(ex, "Svc", "Save");
                custom.AddTrace("Page", "Click");
                return custom;
            }
        }

        [Fact]
        public void CustomExceptionCarriesTraceAndDetails()
        {
            vaCustomException ex = Raised();
            Assert.Equal("Error Ocurred:- disk offline, Please contact Admin for further details", ex.CustomMessage);
            Assert.False(ex.BusinessValidation);
            Assert.Contains("Exception Message: disk offline", ex.CustomErrorDetails);
            Assert.EndsWith("Exception Trace :- \nSvc -> Save" + Environment.NewLine + "Page -> Click" + Environment.NewLine, ex.CustomErrorDetails);
        }

        [Fact]
        public void WriteToLogAppendsToTheDaysFile()
        {
            string folder = "TestLog" + Guid.NewGuid().ToString("N");
            Raised().WriteToLog(folder, true, false);
            // The log name is today formatted as ddMMMyyyy, followed by -CyreVexException.log,
            // inside the named folder under the base directory.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder, DateTime.Now.ToString("ddMMMyyyy") + "-CyreVexException.log");
            Assert.Contains("Svc -> Save", File.ReadAllText(file));
        }

        [Fact]
        public void SoapExceptionRoundTrip()
        {
            vaCustomSoapException soap = new vaCustomSoapException();
            vaCustomException business = new vaCustomException("Server name is required.");
            // A message-only exception comes back as a business validation with its text
            // unchanged.
            soap.HandleSoapException(soap.RaiseException("http://tempuri.org", business));
            Assert.Equal("Server name is required.", soap.CustomMessage);
            Assert.True(soap.BusinessValidation);

            // A service's own namespace, here the web service default with its trailing slash.
            vaCustomException system = Raised();
            soap.HandleSoapException(soap.RaiseException("http://tempuri.org/", system));
            Assert.Equal(system.CustomMessage, soap.CustomMessage);
            Assert.Contains("Svc -> Save", soap.CustomErrorDetails);
            Assert.False(soap.BusinessValidation);
        }
    }
}

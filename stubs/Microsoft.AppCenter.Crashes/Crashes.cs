// Stand-in for the Microsoft.AppCenter.Crashes package (crash reporting service), which is not
// served here: a tracked error is written to standard error, and nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorReport
    {
        public Exception Exception { get; set; }
    }

    public class ErrorAttachmentLog
    {
    }

    public static class Crashes
    {
        public static Func<ErrorReport, bool> ShouldProcessErrorReport { get; set; }
        public static Action ProcessErrorReportStarted { get; set; }
        public static Func<ErrorReport, IEnumerable<ErrorAttachmentLog>> GetErrorAttachments { get; set; }
        public static event EventHandler<ErrorReport> SendingErrorReport;
        public static event EventHandler<ErrorReport> SentErrorReport;
        public static event EventHandler<ErrorReport> FailedToSendErrorReport;

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var props = properties == null ? "" : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
            Console.Error.WriteLine($"[crash report] {exception.GetType().Name}: {exception.Message}{props}");
        }
    }
}

// Stand-in for SharePoint's Microsoft.Office.Server.Diagnostics.PortalLog: the log line goes to
// standard error, where the page host shows it.
using System;

namespace Microsoft.Office.Server.Diagnostics
{
    public static class PortalLog
    {
        public static void LogString(string format, params object[] args)
        {
            Console.Error.WriteLine(format, args);
        }
    }
}

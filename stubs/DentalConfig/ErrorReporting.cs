// Stand-in for the maker's configuration library: error reporting writes the exception to standard error.
using System;

namespace DentalConfig {
    public static class ErrorReporting {
        public static string ErrorOccured { get; } = "An error occurred.";
        public static string ErrorReportHeader { get; } = "Error report";

        public static void HandleException(Exception? e, bool showDialog) {
            Console.Error.WriteLine(ErrorReportHeader + ": " + ErrorOccured);
            Console.Error.WriteLine(e?.ToString());
        }
    }
}

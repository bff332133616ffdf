/*
 * Named levels for diagnostic logging, numbered 0 through 7 in declared order from Off to Verbose.
 */
namespace Platform.Diagnostics
{
    internal enum DiagnosticLogLevel
    {
        /// <summary>
        /// Zero, the enum's default value.
        /// </summary>
        Off,                        //#0
        Performance,                //#1
        Critical,                   //#2
        Exception,                  //#3
        Error,                      //#4
        Warning,                    //#5
        Info,                       //#6
        Verbose                     //#7
    }
}

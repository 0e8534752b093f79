namespace Torronix.Apis.Nams.ReportProgrammingChanges
{
    public enum ProgrammingErrorSeverity
    {
        Information,
        Warning,
        Error,

        // Names the programming flows report their errors by.
        Failure = Error,
        JobCritical = Error
    }
}

namespace Torronix.Apis.Nams.ReportProgrammingChanges
{
    public enum ProgrammingErrorSeverity
    {
        Information,
        Warning,
        Error
    }
}

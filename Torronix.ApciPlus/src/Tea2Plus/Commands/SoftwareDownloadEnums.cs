/*
 * Names the Tea2Plus download phases and the pre-, main and post-programming steps.
 */
namespace Torronix.ApciPlus.Tea2Plus.Commands
{
    public enum SoftwareDownloadPhase
    {
        Bootloader,
        Softwares
    }

    public enum SoftwareDownloadStep
    {
        PreProgrammingStep,
        ProgrammingStep,
        PostProgrammingStep
    }
}

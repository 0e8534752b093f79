/*
 * Builds erase and signature timeouts with gradient 0 and offset uint.MaxValue.
 * LinearTimeoutExpressionMs.GetMaximum treats that offset as unlimited and returns uint.MaxValue
 * for any software. The internal setters let this assembly replace either expression.
 */
namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
    public class ComponentProgrammingTimeouts
    {
        internal ComponentProgrammingTimeouts()
        {
            MaximumFlashEraseMs = new LinearTimeoutExpressionMs();
            MaximumFlashEraseMs.Gradient = 0;
            MaximumFlashEraseMs.Offset = uint.MaxValue;
            MaximumSignatureCalculationMs = new LinearTimeoutExpressionMs();
            MaximumSignatureCalculationMs.Gradient = 0;
            MaximumSignatureCalculationMs.Offset = uint.MaxValue;
        }

        public LinearTimeoutExpressionMs MaximumFlashEraseMs { get; internal set; }

        public LinearTimeoutExpressionMs MaximumSignatureCalculationMs { get; internal set; }
    }
}

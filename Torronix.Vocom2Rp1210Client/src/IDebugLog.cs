/*
 * Logging contract with three severity levels, each taking one message string.
 */
namespace Torronix.Vocom2Rp1210Client
{
  public interface IDebugLog
  {
    void Info(string msg);
    void Warn(string msg);
    void Error(string msg);
  }
}

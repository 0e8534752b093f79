/*
 * Snap returns a Photo whose call stack leaves out frames from this logging namespace, so the
 * stack begins with the logging caller.
 */
namespace Torronix.ApciPlus.Logging
{
  internal static class Camera
  {
    internal static Photo Snap()
    {
      return new Photo();
    }
  }

  internal class Photo
  {
    private CallStack callStack;

    internal Photo()
    {
      callStack = CallStack.Capture(GetType().Namespace);
    }

    internal CallStack CallStack { get { return callStack; } }
  }
}

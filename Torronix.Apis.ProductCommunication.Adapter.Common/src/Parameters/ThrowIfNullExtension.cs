using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Extensions
{
    /// <summary>
    /// Extension class for throw if null
    /// </summary>
    public static class ThrowIfNullExtension
    {
        
        /// <summary>
        /// Extension method to throw ArgumentNullException
        /// </summary>
        /// <exception cref="System.ArgumentNullException">if object is null</exception>
        /// <typeparam name="T">Type of object im question</typeparam>
        /// <param name="obj"></param>
        /// <param name="paramName"></param>
        /// <param name="filePath"></param>
        /// <param name="memberName"></param>
        /// <param name="lineNumber"></param>
        public static void ArgumentNullExceptionOnNull<T>(this T obj
                , string paramName = "unknown"
                , [CallerFilePath] string filePath = ""
                , [CallerMemberName] string memberName = ""
                , [CallerLineNumber] int lineNumber = 0)
            where T : class 
        {
            // The caller-info attributes fill in the file, member and line at the call site, so
            // the message points at the caller.
            if (obj == null)
            {
                throw new System.ArgumentNullException(
                    paramName:    paramName, 
                    message: $@"Line: {lineNumber}|{filePath}.{memberName}()");
            }
        }

        /// <summary>
        /// Extension method to throw ArgumentNullException
        /// </summary>
        /// <exception cref="System.ArgumentNullException">if object is null</exception>
        /// <typeparam name="T">Type of object im question</typeparam>
        /// <param name="list"></param>
        /// <param name="paramName"></param>
        /// <param name="filePath"></param>
        /// <param name="memberName"></param>
        /// <param name="lineNumber"></param>
        public static void ArgumentNullExceptionOnNull<T>(this IEnumerable<T> list
                , string paramName = "unknown"
                , [CallerFilePath] string filePath = ""
                , [CallerMemberName] string memberName = ""
                , [CallerLineNumber] int lineNumber = 0)
            where T : class
        {
            // Throws both for a null sequence and for a sequence that contains a null item. The
            // sequence is enumerated until the first null is found.
            if (list == null || list.Any(x => x == null))
            {
                throw new System.ArgumentNullException(
                    paramName: paramName,
                    message: $@"Line: {lineNumber}|{filePath}.{memberName}()");
            }
        }
    }
}

/*
 * Turns a failure from a call to NAMS into a NamsClientException or one of its subtypes, chosen by
 * the numeric code in the error body. The body is parsed only when the inner exception is an
 * HttpGatewayException, whose Content is read as JSON with code, message, description and category
 * fields. Known codes map to dedicated exception types that carry the category and description.
 * Unknown codes give the base type with ErrorCode set, and unreadable bodies or other failures
 * give a generic NamsClientException wrapping the original.
 */
using Newtonsoft.Json;
using System;
using Torronix.Apis.Nams.Exceptions;
using Torronix.Apis.ServicesGateway.Exceptions;

namespace Torronix.Apis.Nams
{
    internal static class Extensions
    {

        internal static NamsClientException ToNamsClientException(this Exception ex)
        {
            // Only the inner exception is tested, so an HttpGatewayException passed directly as ex
            // takes the else branch.
            if (ex.InnerException is HttpGatewayException exception)
            {
                try
                {
                    // If the body is not JSON or a field is missing, one of these lines throws,
                    // and the catch below returns the generic wrapper.
                    dynamic detailedCause = JsonConvert.DeserializeObject(exception.Content);
                    // The cast needs a numeric code; a non-numeric value also falls through to the
                    // catch.
                    int code = (int)detailedCause.code;
                    var message = detailedCause.message.ToString();
                    var description = detailedCause.description.ToString();
                    var category = detailedCause.category.ToString();
                    // Each case label is a subtype's NamsCode constant, so the constants must be
                    // distinct for the switch to compile.
                    switch (code)
                    {
                        case ProductNotFoundException.NamsCode:
                            return new ProductNotFoundException(message)
                            {
                                Category = category,
                                Description = description
                            };
                        case KitAlreadyAppliedException.NamsCode:
                            return new KitAlreadyAppliedException(message)
                            {
                                Category = category,
                                Description = description
                            };

                        case SoftwareLockAlreadyExistsException.NamsCode:
                            return new SoftwareLockAlreadyExistsException(message)
                            {
                                Category = category,
                                Description = description
                            };
                        case KitNotFoundException.NamsCode:
                            return new KitNotFoundException(message)
                            {
                                Category = category,
                                Description = description
                            };

                        case KitNotApplicableException.NamsCode:
                            return new KitNotApplicableException(message)
                            {
                                Category = category,
                                Description = description
                            };
                        case ReportingToNamsException.NamsCode:
                            return new ReportingToNamsException(message)
                            {
                                Category = category,
                                Description = description
                            };

                        // No subtype matches this code, so the raw value is kept in ErrorCode; the
                        // dedicated subtypes above do not set it.
                        default:
                            return new NamsClientException(message)
                            {
                                ErrorCode = code,
                                Category = category,
                                Description = description
                            };
                    }
                }

                catch (Exception)
                {
                    //The http request was not a nams
                    return new NamsClientException("An error occurred when communicating with NAMS. See inner exception for details.", ex);
                }
            }
            else
            {
                // Passing ex as the inner exception keeps the original failure, including any
                // gateway error, available to callers.
                return new NamsClientException("An error occurred when communicating with NAMS. See inner exception for details.", ex);
            }
        }
    }

}

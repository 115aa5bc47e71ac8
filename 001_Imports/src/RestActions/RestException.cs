/*
 * Carries a failed REST call's URL, HTTP status and error list on an HttpRequestException whose
 * message is always the same fixed text, so callers must read the details from the properties.
 */
namespace Imports.RestActions;

using System.Collections.Generic;
using System.Net;
using System.Net.Http;

using Veldalin.Api.Models;

public class RestException(
    string requestUrl,
    HttpStatusCode httpStatusCode,
    IList<Error> errors)
    : HttpRequestException(message: "Exception occurred in Rest request")
{
    #region Properties

    public HttpStatusCode? HttpStatusCode { get; set; } = httpStatusCode;

    public string RequestUrl { get; set; } = requestUrl;

    public IList<Error> Errors { get; set; } = errors;

    #endregion // Properties
}

/*
 * Sorts exceptions from Google API calls into retryable and non-retryable, and holds a status text
 * with a timestamp. ShouldRetry returns true to ask for a retry and false for an ignored status
 * code under Null behaviour; in every other case it throws NonRetryableException.
 * HasTransientMessage supplies the message check used for Forbidden responses.
 */
using mireza.Common;
using Google;
using mireza.Migration.Google;
using NLog;

using System;
using System.Collections.Generic;
using System.Net;

internal sealed class GoogleApiErrorHandler
{
    private static readonly Logger logger = LogManager.GetLogger(StringResolver.GetString(1459959003));
    private static readonly Random _random = new Random();

    /// <summary>
    /// True if the message contains any of four fixed substrings; a null message gives false.
    /// </summary>
    public static bool HasTransientMessage(GoogleApiException e)
    {
        return e.Message != null && (e.Message.Contains(StringResolver.GetString(1459973525)) ||
            e.Message.Contains(StringResolver.GetString(1459973565))
            || e.Message.Contains(StringResolver.GetString(1459959038)) ||
            e.Message.Contains(StringResolver.GetString(1459959009)));
    }

    /// <summary>
    /// Any exception that is not a GoogleApiException, including null, throws at once.
    /// </summary>
    public static bool ShouldRetry(Exception ex, List<HttpStatusCode> ignoredStatusCodes, ReturnBehaviour returnBehaviour)
    {
        var googleEx = ex as GoogleApiException;

        if (googleEx == null)
        {
            // Not a Google exception
            throw new NonRetryableException(ex);
        }

        // An ignored code whose returnBehaviour matches neither case falls through and is
        // classified like any other status.
        if (ignoredStatusCodes != null && ignoredStatusCodes.Contains(googleEx.HttpStatusCode))
        {
            switch (returnBehaviour)
            {
                case ReturnBehaviour.Throw:
                    throw new NonRetryableException(googleEx);
                case ReturnBehaviour.Null:
                    return false;
            }
        }

        var message = string.Format(StringResolver.GetString(1459958925), googleEx.HttpStatusCode,
            (int)googleEx.HttpStatusCode);


        switch (googleEx.HttpStatusCode)
        {
            case HttpStatusCode.Forbidden:
                if (HasTransientMessage(googleEx))
                {
                    return true;
                }
                throw new NonRetryableException(message, googleEx);

            // A 500 is retried unless its message contains one fixed substring, which makes it
            // final.
            case HttpStatusCode.InternalServerError:
                if (ex.Message != null && ex.Message.Contains(StringResolver.GetString(1459973537)))
                {
                    throw new NonRetryableException(message, googleEx);
                }
                return true;

            case HttpStatusCode.ServiceUnavailable:
                return true;

            // Any other status, e.g. 404, throws with a message built from the enum name and
            // number, NotFound and 404.
            default:
                throw new NonRetryableException(message, googleEx);
        }
    }
}

/// <summary>
/// Text and time are set separately, so SetStatusText leaves the time unchanged; before any set
/// they are null and DateTime.MinValue.
/// </summary>
internal sealed class StatusRecord
{
    private string statusText;
    private DateTime statusTime;

    public string GetStatusText()
    {
        return statusText;
    }

    public void SetStatusText(string value)
    {
        statusText = value;
    }

    public DateTime GetStatusTime()
    {
        return statusTime;
    }

    public void SetStatusTime(DateTime value)
    {
        statusTime = value;
    }
}

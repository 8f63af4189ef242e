/*
 * Builds one readable string from a Google API exception, with the numeric and named HTTP status
 * and every reported reason and message.
 */
using Google;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Web;

internal static class GoogleApiExceptionExtensions
{
    public static string GetFullErrorMessage(this GoogleApiException ex)
    {
        if (ex.Error?.Errors != null && ex.Error.Errors.Any())
        {
            StringBuilder sb = new();

            string separator = string.Empty;
            foreach (var error in ex.Error?.Errors)
            {
                sb.Append(separator);
                // Two errors give "Error: [a] - x -- Error: [b] - y".
                sb.Append($"Error: [{error.Reason}] - {error.Message}");
                separator = " -- ";
            }

            var output = $"Response was {(int)ex.HttpStatusCode} - {ex.HttpStatusCode}: {sb}";
            // The exception message is appended only when the built text does not already contain
            // it.
            if (!output.Contains(ex.Message))
            {
                output += $" . {ex.Message}";
            }

            return output;
        }
        else
        {
            return $"Response was {(int)ex.HttpStatusCode} - {ex.HttpStatusCode}: {ex.Message}";
        }
    }
}

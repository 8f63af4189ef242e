using System.Collections.Generic;

namespace mireza.Migration.Oracle.Communications
{
    /// <summary>
    /// Defines an interface for Oracle communications Web Request related actions
    /// </summary>
    public interface IOracleCommunicationsWebRequestHelper
    {
        /// <summary>
        /// Execute WebRequest
        /// </summary>
        /// <param name="actionInfo"></param>
        /// <param name="url"></param>
        /// <param name="method"></param>
        /// <param name="contentType"></param>
        /// <param name="payLoad"></param>
        string Execute(string actionInfo, string url, string method, string contentType = null, string payLoad = null);

        /// <summary>
        /// Execute WebRequest
        /// </summary>
        /// <param name="actionInfo"></param>
        /// <param name="url"></param>
        /// <param name="queryStringParams"></param>
        /// <param name="method"></param>
        /// <param name="contentType"></param>
        /// <param name="payLoad"></param>
        string Execute(string actionInfo, string url, Dictionary<string, string> queryStringParams, string method, string contentType = null, string payLoad = null);
    }
}

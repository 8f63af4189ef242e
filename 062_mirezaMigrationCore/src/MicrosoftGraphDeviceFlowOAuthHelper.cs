/*
 * Keeps a Microsoft Graph device-flow code in a local cache and clears the application's Graph
 * auth cache file. DeviceCodeSave copies the device code, message and user code into a new cache
 * record under the fixed Id "devicecode", and GetDeviceCode loads that same Id and returns its
 * DeviceCode. Both methods log any failure and rethrow it, so callers still see the exception.
 * Clear deletes the "microsoftgraph" auth cache file, the same path that
 * MicrosoftGraphTokenHelper.Clear removes.
 */
using NLog;
using Pri.LongPath;
using System;
using mireza.Common;

namespace mireza.Migration.Core
{
    public static class MicrosoftGraphDeviceFlowOAuthHelper
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(MicrosoftGraphDeviceFlowOAuthHelper));
        public static string GetDeviceCode(Configuration configuration)
        {
            try
            {
                ThrowIf.Argument.IsNull(configuration, nameof(configuration));

                var oAuthToken = new MicrosoftGraphDeviceFlowOAuthCache(configuration);
                // The Id passed here must match the fixed Id that DeviceCodeSave writes, or the
                // saved record is not found.
                oAuthToken.Load("devicecode");

                return oAuthToken?.DeviceCode;

            }
            catch (Exception ex)
            {
                logger.Error(ex, "GetDeviceCode Error:{0}", ex.Message);

                throw;
            }
        }

        /// <summary>
        /// SAVE Device Code
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="token"></param>
        public static void DeviceCodeSave(Configuration configuration, MicrosoftGraphDeviceFlowOAuthCache token)
        {
            try
            {
                ThrowIf.Argument.IsNull(configuration, nameof(configuration));
                ThrowIf.Argument.IsNull(token, nameof(token));

                // UserId is always empty and Id is always "devicecode", so there is one
                // device-code slot per cache, and it is the one GetDeviceCode reads.
                var oAuthToken = new MicrosoftGraphDeviceFlowOAuthCache(configuration)
                {
                    DeviceCode = token.DeviceCode,
                    Message = token.Message,
                    UserId = "",
                    UserCode = token.UserCode,
                    Id = "devicecode"
                };

                oAuthToken.Save();

            }
            catch (Exception ex)
            {
                logger.Error(ex, "DeviceCodeSave Error:{0}", ex.Message);

                throw;
            }
        }
        /// <summary>
        /// Clear DeviceCode
        /// </summary>
        /// <param name="configuration"></param>
        public static void Clear(Configuration configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            // SQLite connection pools are cleared before the file is deleted, so pooled
            // connections are released first.
            DatabaseCreator.SQLiteClearAllPools();

            var targetPath = configuration.StorageContext.GetAuthCacheFileName(configuration.ApplicationName, "microsoftgraph");

            // A missing file is not an error, so clearing an empty cache does nothing more.
            if (File.Exists(targetPath))
            {
                File.Delete(targetPath);
            }

        }

    }
}

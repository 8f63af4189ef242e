/*
 * Reads user configurations from a semicolon-separated CSV file with a header row, then adjusts
 * each record: public-folder names lose their leading slashes and users without a password get a
 * generated one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;

namespace mireza.Migration.Core
{
    public static class CsvUtils
    {
        public static List<UserConfiguration> ImportUsersFromFile(string location)
        {
            List<UserConfiguration> result;
            // The null callbacks switch off CsvHelper's missing-field and header checks, so an
            // absent column leaves its property at the default instead of throwing.
            var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = ";",
                MissingFieldFound = null,
                HeaderValidated = null
            };
            using (var reader = new CsvReader(new StreamReader(System.IO.File.OpenRead(location)), csvConfiguration, false))
            {
                result = reader.GetRecords<UserConfiguration>().ToList();
            }

            foreach (var userConfiguration in result)
            {
                // TrimStart drops every leading slash, so "//Team/Docs" becomes "Team/Docs".
                if (userConfiguration.ExportObjectType.Equals(UserType.PublicFolder) 
                    && userConfiguration.ExportName.StartsWith(@"/"))
                    userConfiguration.ExportName = userConfiguration.ExportName.TrimStart('/');
                if (userConfiguration.ExportObjectType.Equals(UserType.User) && string.IsNullOrEmpty(userConfiguration.Password))
                    userConfiguration.Password = mireza.Common.PasswordGenerator.Generate(10);
            }

            return result;
        }
    }
}

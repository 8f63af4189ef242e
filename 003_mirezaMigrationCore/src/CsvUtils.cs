/*
 * Reads user configurations from a CSV file and normalises them: public folder names lose their
 * leading slashes, and users without a password get a generated one.
 */
using CsvHelper;
using CsvHelper.Configuration;
using mireza.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace mireza.Migration.Core
{
    public static class CsvUtils
    {
        public static List<UserConfiguration> ImportUsersFromFile(String location)
        {
            CsvHelper.Configuration.Configuration configuration = new CsvHelper.Configuration.Configuration();
            configuration.Delimiter = Resources.CommaStringDelimiter;
            // Setting these callbacks to null stops CsvHelper from throwing when a column is
            // absent or a header does not match, so a missing column leaves its property at its
            // default.
            configuration.MissingFieldFound = null;
            configuration.HeaderValidated = null;

            List<UserConfiguration> configurations;
            using (var csvReader = new CsvReader(new StreamReader(location), configuration))
            {
                // ToList forces the lazy GetRecords to run while the reader is still open.
                configurations = csvReader.GetRecords<UserConfiguration>().ToList();
            }

            foreach (var u in configurations)
            {
                if (u.ExportObjectType.Equals(UserType.PublicFolder) && u.ExportName.StartsWith(Resources.SlashDelimiter))
                {
                    // TrimStart removes every leading '/', so "//Sales/Q1" becomes "Sales/Q1".
                    u.ExportName = u.ExportName.TrimStart('/');
                }

                if (u.ExportObjectType.Equals(UserType.User) && string.IsNullOrEmpty(u.Password))
                {
                    u.Password = PasswordGenerator.Generate(10);
                }
            }

            return configurations;
        }

        
    }
}

/*
 * Checks an item's name and size against limits: forbidden characters, the ".vti_" name part, the
 * reserved "_vti_cnf" folder name, files of 15GB or more, and folder names starting with an
 * apostrophe. Validate runs Init first, which resets _result and takes the name. The four checks
 * then run in turn, each adding zero or more entries to that same list, which is returned. Naming
 * entries go through WrapLimitationConsiderChildEffects, so on folders they also say that
 * subfolders and files are affected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
    /// <summary>
    /// Validators naming limitations
    /// </summary>
    public class CommonExchangeScanItemValidator : AbstractScanItemValidator
    {
        /// <summary>
        /// Folder names starting with any entry here are rejected; the apostrophe is the only
        /// entry.
        /// </summary>
        private string[] reservedNames = { "'" };
        private Regex regex;

        public CommonExchangeScanItemValidator()
            : base()
        {
            // Matches %, :, #, * and any & not followed by "amp;", so "a&amp;b" passes but "a&b"
            // is flagged.
            this.regex = new Regex(@"(%|&(?!amp;)|:|#|\*)");
        }

        public override List<LimitationData> Validate(ReportItemBase item)
        {
            Init(item);

            ValidateForbiddenSpecialChars();
            ValidateSpecialNames();
            ValidateSize();
            ValidateForbiddenNamesSubstring();

            return _result;
        }

        private void ValidateForbiddenSpecialChars()
        {
            // All matches go into one entry, duplicates included; e.g. "a%b#c%" yields "Name
            // contains invalid char(s) '%, #, %'".
            var matches = regex.Matches(_name);
            if (matches.Count > 0)
            {
                string[] foundSpecials = matches.Cast<Match>().Select(i => i.Value).ToArray();
                string invalidChars = string.Join(", ", foundSpecials);

                _result.Add(new LimitationData(LimitationState.Naming, WrapLimitationConsiderChildEffects("Name contains invalid char(s) '" + invalidChars + "'")));
            }
        }

        private void ValidateSpecialNames()
        {
            if (_name.Contains(".vti_"))
            {
                _result.Add(new LimitationData(LimitationState.Naming, WrapLimitationConsiderChildEffects("Name \"" + _name + "\" contains invalid name part \".vti_\"")));
            }

            // Exact, case-sensitive match, for folders only; a file named "_vti_cnf" contains no
            // ".vti_" and so passes both checks.
            if (_item.IsFolder && _name == "_vti_cnf")
            {
                _result.Add(new LimitationData(LimitationState.Naming, WrapLimitationConsiderChildEffects("Name \"_vti_cnf\" is reserved and must not be used as folder name")));
            }
        }

        private void ValidateSize()
        {
            // Folders are skipped; the test is >=, so a file exactly at this size is already
            // flagged.
            if (!_item.IsFolder && _item.Size >= 16106119114L)
            {
                _result.Add(new LimitationData(LimitationState.Invalid, "File-size exceeds 15GB"));
            }
        }

        private void ValidateForbiddenNamesSubstring()
        {
            if (_item.IsFolder)
            {
                foreach (string forbName in reservedNames)
                {
                    if (_name.StartsWith(forbName))
                    {
                        _result.Add(new LimitationData(LimitationState.Naming, WrapLimitationConsiderChildEffects("Forbidden name \"" + forbName + "\" at the beginning of the name")));
                    }
                }
            }
        }

        private string GetCoverdMatches(MatchCollection matches)
        {
            string[] foundSpecials = matches.Cast<Match>().Select(i => i.Value).ToArray();
            return string.Join(", ", foundSpecials);
        }
    }
}

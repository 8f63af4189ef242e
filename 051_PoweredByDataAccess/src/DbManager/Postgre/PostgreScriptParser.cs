using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace PoweredBy.DataAccess.DbManager.Postgre
{
    /// <summary>
    /// Splits a SQL script so that each DO $$ ... END $$; block is sent as its own command.
    /// </summary>
    public static class PostgreScriptParser
    {
        /// <summary>
        /// The lazy match stops at the first closing END $$;. The match is case-sensitive, so a
        /// lowercase "do" is not split out.
        /// </summary>
        private const string PARSE_TOTAL_SCRIPT_REGEX = @"DO\s+\$\$(.*?)END\s+\$\$;";

        /// <summary>
        /// Output order is the text before the first DO block, then each DO block (with the text
        /// between two blocks in its place), then the text after the last block. A script with no
        /// DO block comes back unchanged as a single element.
        /// </summary>
        public static List<string> ParseTotalScript(string totalScript)
        {
            var result = new List<string>();
            var doBlocks = new List<string>();
            
            var notDoBlock = new StringBuilder();
            var restOfTheScript = new StringBuilder();
            int lastRemainedLineIndex = 0;
            int doBlocksCount = 0;

            // The regex matches each block from the capital "DO" word to its closing "END $$;"
            var reg = new Regex(PARSE_TOTAL_SCRIPT_REGEX, RegexOptions.Singleline);
            var matches = reg.Matches(totalScript);
            
            if (matches.Count > 0)
            {
                foreach (Match match in matches)
                {
                    if (doBlocksCount == 0)
                    {
                        // We have to read all commands, till we initially reach the first delimiter of "DO" blocks e.g $$
                        notDoBlock.Append(totalScript.Substring(0, match.Index).Trim());
                    }
                    else
                    {
                        // Commands between two "DO" blocks are sent in their place, between those blocks
                        var betweenDoBlocks = totalScript.Substring(lastRemainedLineIndex, match.Index - lastRemainedLineIndex).Trim();
                        if (betweenDoBlocks.Length > 0)
                        {
                            doBlocks.Add(betweenDoBlocks);
                        }
                    }
                        
                    doBlocks.Add(match.Value.Trim());

                    lastRemainedLineIndex = match.Index + match.Length;
                    doBlocksCount++;
                }

                if (lastRemainedLineIndex < totalScript.Length)
                {
                    // We have to read all commands, after the last "DO" block
                    restOfTheScript.Append(totalScript.Substring(lastRemainedLineIndex).Trim());
                }

                if (notDoBlock.Length > 0)
                {
                    result.Add(notDoBlock.ToString());
                }

                if (doBlocks.Count > 0)
                {
                    result.AddRange(doBlocks);
                }

                if (restOfTheScript.Length > 0)
                {
                    result.Add(restOfTheScript.ToString());
                }
            }
            else
            {
                result.Add(totalScript);
            }

            return result;
        }
    }
}

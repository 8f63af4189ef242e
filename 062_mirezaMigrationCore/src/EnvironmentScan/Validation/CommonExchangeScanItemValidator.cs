/*
 * Checks an item's name and size against migration rules for Google Drive: disallowed characters,
 * a percent sign, a reserved backup folder name, files at or above a size threshold, and folder
 * names with a restricted prefix. Validate runs the checks in a fixed order and each appends to
 * the shared result list, so one item can collect several limitations. Naming messages go through
 * WrapLimitationConsiderChildEffects, which adds the child warning for folders.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
	public class CommonExchangeScanItemValidator : AbstractScanItemValidator
	{
		private readonly Regex _regex;
		string[] _restrictedFolderNames = new string[] { "OSTFOLDER_" };

		public CommonExchangeScanItemValidator()
		{
			// Matches one character at a time outside the listed letters, digits, whitespace and
			// punctuation; '%' is in the allowed set, so the percent check handles it separately.
			_regex = new Regex("(([^A-Za-z0-9\\s\\-;!@#$%^'_`{}~.()+=,\\[\\]]))");
		}

		public override System.Collections.Generic.List<LimitationData> Validate(ReportItemBase item)
		{
			Init(item);

			// Results appear in the list in this call order.
			CheckForDisallowedCharactersInName();
			CheckForPercentageInName();
			CheckForOversizedFiles();
			CheckForRestrictedFolderNames();

			return _result;
		}

		private void CheckForDisallowedCharactersInName()
		{
			var invalidCharacters = _regex.Matches(_name);
			if (invalidCharacters.Count > 0)
			{
				var foundCharacters = GetCharacterPattern(invalidCharacters);

				_result.Add(new LimitationData(
					LimitationState.Naming,
					WrapLimitationConsiderChildEffects($"'{foundCharacters}' are not allowed and will be replaced. Review includes/excludes")));
			}
		}

		private void CheckForPercentageInName()
		{
			// Applies to files and folders alike, and the message repeats the whole name.
			if (_name.Contains("%"))
			{
				_result.Add(new LimitationData(
					LimitationState.Naming,
					WrapLimitationConsiderChildEffects($"'{_name}' contains '%'. The Google Drive API will not allow administratively creating file or folder with percentage sign in the name.  Name will be changed.")));
			}

			// Exact, case-sensitive match on the whole folder name.
			if (_item.IsFolder && _name == "WindowsImageBackup")
			{
				_result.Add(new LimitationData(
					LimitationState.Naming,
					WrapLimitationConsiderChildEffects("Starting with Windows Vista the operating system (and Vista Business), allows to directly back up a running system to a locally connected hard drive. These backups are made using \"Shadow Copy\". This folder \"WindowsImageBackup\" will be flagged by Google as malware or spyware, for that reason this folder will not get migrated")));
			}
		}

		private void CheckForOversizedFiles()
		{
			// Files only, and the byte threshold is inclusive.
			if (!_item.IsFolder && _item.Size >= 16106119114)
			{
				_result.Add(new LimitationData(LimitationState.Invalid, "The item size exceeds the limit for Google Drive migration"));
			}
		}

		private void CheckForRestrictedFolderNames()
		{
			if (_item.IsFolder)
			{
				foreach (var restrictedFolderName in _restrictedFolderNames)
				{
					// Case-sensitive prefix test, so "OSTFOLDER_1" is flagged and "ostfolder_1" is
					// not.
					if (_name.StartsWith(restrictedFolderName))
					{
						_result.Add(new LimitationData(
							LimitationState.Naming,
							WrapLimitationConsiderChildEffects($"{restrictedFolderName}* Strings should not be added as folder names")));
					}
				}
			}
		}

		private string GetCharacterPattern(MatchCollection matches)
		{
			// Each match is one character and repeats are kept: the name "a*b*c" gives "*, *".
			string[] values = matches.Cast<Match>().Select(o => o.Value).ToArray();
			var joinResult = string.Join(", ", values);
			return joinResult;
		}
	}
}

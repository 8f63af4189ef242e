/*
 * Static builders for request URLs, grouped in nested classes by the kind of resource addressed.
 * Each method slots its arguments into a format string taken from StringTable, with the base URL
 * always as argument {0}. The URL shape therefore lives in the table, and the method only fixes
 * argument order and types. Only the two Encoded methods escape their value; the others insert
 * strings as given.
 */
using System;
using System.Web;

internal static class UrlFormats
{
	public static class QueryUrlFormats
	{
		/// <summary>
		/// The value first has one table string replaced by another, then goes through
		/// HttpUtility.UrlEncode, which percent-encodes reserved characters and turns spaces into
		/// '+'. A null value throws on Replace.
		/// </summary>
		public static string BuildEncodedUrl(string baseUrl, string value)
		{
			value = HttpUtility.UrlEncode(value.Replace(StringTable.xp(1968680542), StringTable.xp(1968670391)));
			return string.Format(StringTable.xp(1968670392), baseUrl, value);
		}

		public static string BuildUrl(string baseUrl)
		{
			return string.Format(StringTable.xp(1968670435), baseUrl);
		}

		/// <summary>
		/// Plain concatenation, so the table string is appended as is, with no placeholders filled.
		/// </summary>
		public static string AppendSuffix(string baseUrl)
		{
			return baseUrl + StringTable.xp(1968670215);
		}

		public static string BuildIndexedUrl(string baseUrl, int index)
		{
			return string.Format(StringTable.xp(1968669112), baseUrl, index);
		}

		/// <summary>
		/// Unlike BuildEncodedPairUrl, the value goes in unescaped, so it must already be fit for a
		/// URL.
		/// </summary>
		public static string BuildPairUrl(string baseUrl, string value)
		{
			return string.Format(StringTable.xp(1968669060), baseUrl, value);
		}

		public static string BuildEncodedPairUrl(string baseUrl, string value)
		{
			// Applies the same replacement and encoding as BuildEncodedUrl, but feeds a different
			// format string.
			value = HttpUtility.UrlEncode(value.Replace(StringTable.xp(1968680542), StringTable.xp(1968670391)));
			return string.Format(StringTable.xp(1968669156), baseUrl, value);
		}
	}

	public static class GuidUrlFormats
	{
		/// <summary>
		/// A Guid formatted through string.Format takes its default hyphenated form without braces,
		/// and so does every Guid argument in this class.
		/// </summary>
		public static string BuildGuidIndexPath(string baseUrl, Guid id, int index)
		{
			return string.Format(StringTable.xp(1968670673), baseUrl, id, index);
		}

		public static string BuildGuidIndexQuery(string baseUrl, Guid id, int index)
		{
			return string.Format(StringTable.xp(1968670482), baseUrl, id, index);
		}
	}

	public static class ObjectUrlFormats
	{
		public static string BuildStringPath(string baseUrl, string value)
		{
			return string.Format(StringTable.xp(1968670134), baseUrl, value);
		}

		public static string BuildStringQuery(string baseUrl, string value)
		{
			return string.Format(StringTable.xp(1968670191), baseUrl, value);
		}

		public static string BuildGuidIndexItem(string baseUrl, Guid id, int index)
		{
			return string.Format(StringTable.xp(1968669976), baseUrl, id, index);
		}

		public static string BuildGuidFieldList(string baseUrl, Guid id)
		{
			// Five arguments are passed (base URL, id and three fixed table strings), so the
			// format string may use placeholders {0} to {4}; a higher index throws
			// FormatException.
			return string.Format(StringTable.xp(1968670063), new object[]
			{
				baseUrl,
				id,
				StringTable.xp(1968669818),
				StringTable.xp(1968669776),
				StringTable.xp(1968669767)
			});
		}

		public static string BuildGuidStringPath(string baseUrl, Guid id, string value)
		{
			return string.Format(StringTable.xp(1968670651), baseUrl, id, value);
		}

		/// <summary>
		/// BuildRoleByTitle is the only role builder here that takes no Guid.
		/// </summary>
		public static class RoleUrlFormats
		{
			public static string BuildRoleByName(string baseUrl, Guid id, string name)
			{
				return string.Format(StringTable.xp(1968671589), baseUrl, id, name);
			}

			public static string BuildRoleById(string baseUrl, Guid id, Guid roleId)
			{
				return string.Format(StringTable.xp(1968671563), baseUrl, id, roleId);
			}

			public static string BuildRoleByTitle(string baseUrl, string title)
			{
				return string.Format(StringTable.xp(1968671365), baseUrl, title);
			}

			public static string BuildRoleByOwner(string baseUrl, string owner, Guid id)
			{
				// The format receives id as {1} and owner as {2}, the reverse of the parameter
				// order.
				return string.Format(StringTable.xp(1968671459), baseUrl, id, owner);
			}

			public static string BuildRoleList(string baseUrl, Guid id)
			{
				return string.Format(StringTable.xp(1968671277), baseUrl, id);
			}
		}

		public static class ListUrlFormats
		{
			public static string BuildListItemPath(string baseUrl, Guid id, string value)
			{
				return string.Format(StringTable.xp(1968671329), baseUrl, id, value);
			}
		}
	}

	public static class FolderUrlFormats
	{
		public static string BuildFolderPath(string baseUrl)
		{
			return string.Format(StringTable.xp(1968670924), baseUrl);
		}
	}

	public static class ItemUrlFormats
	{
		public static string BuildItemPath(string baseUrl)
		{
			return string.Format(StringTable.xp(1968670958), baseUrl);
		}

		public static class AttachmentUrlFormats
		{
			public static string BuildAttachmentPath(string baseUrl, Guid id, int index)
			{
				return string.Format(StringTable.xp(1968672617), baseUrl, id, index);
			}

			public static string BuildAttachmentQuery(string baseUrl, Guid id, int itemIndex, int principalId, RoleHelper.RoleLevel level)
			{
				// level is cast to int so its numeric value, not the enum member's name, appears
				// in the URL. The two message queries below do the same.
				return string.Format(StringTable.xp(1968672412), new object[] { baseUrl, id, itemIndex, principalId, (int)level });
			}

			public static string BuildAttachmentItemQuery(string baseUrl, Guid id, int itemIndex, int principalId, RoleHelper.RoleLevel level)
			{
				return string.Format(StringTable.xp(1968672300), new object[] { baseUrl, id, itemIndex, principalId, (int)level });
			}
		}

		public static class MessageUrlFormats
		{
			public static string BuildMessagePath(string baseUrl, Guid id)
			{
				return string.Format(StringTable.xp(1968671167), baseUrl, id);
			}

			public static string BuildMessageQuery(string baseUrl, Guid id, int principalId, RoleHelper.RoleLevel level)
			{
				return string.Format(StringTable.xp(1968671189), new object[] { baseUrl, id, principalId, (int)level });
			}

			public static string BuildMessageItemQuery(string baseUrl, Guid id, int principalId, RoleHelper.RoleLevel level)
			{
				return string.Format(StringTable.xp(1968671080), new object[] { baseUrl, id, principalId, (int)level });
			}
		}
	}

	public static class SiteUrlFormats
	{
		public static string BuildSitePath(string baseUrl, Guid id, string value)
		{
			return string.Format(StringTable.xp(1968670759), baseUrl, id, value);
		}
	}

	public static class GroupUrlFormats
	{
		public static string BuildGroupPath(string baseUrl)
		{
			return string.Format(StringTable.xp(1968671548), baseUrl);
		}

		public static string BuildGroupIndexPath(string baseUrl, int index)
		{
			return string.Format(StringTable.xp(1968671506), baseUrl, index);
		}
	}

	public static class ContentUrlFormats
	{
		public static string BuildContentPath(string baseUrl)
		{
			return string.Format(StringTable.xp(1968670557), baseUrl);
		}
	}

	public static class FileUrlFormats
	{
		public static string BuildFilePath(string baseUrl, string value)
		{
			return string.Format(StringTable.xp(1968670797), baseUrl, value);
		}

		public static string BuildFileQuery(string baseUrl, string value)
		{
			return string.Format(StringTable.xp(1968671620), baseUrl, value);
		}

		public static string BuildFileIdPath(string baseUrl, Guid id)
		{
			return string.Format(StringTable.xp(1968671738), baseUrl, id);
		}
	}
}

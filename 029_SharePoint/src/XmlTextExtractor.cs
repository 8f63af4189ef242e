/*
 * Turns an XML name-resolution response into one delimited string and leaves non-XML input as it
 * is. Email addresses are appended first, then display names, then item ids, each with a "::"
 * prefix.
 */
using System;
using System.Text;
using System.Xml;
using NLog;

internal sealed class XmlTextExtractor
{
	public XmlTextExtractor()
	{
	}

	internal static Logger Log = LogManager.GetLogger(nameof(XmlTextExtractor));

	/// <summary>
	/// Matches by qualified tag name, so only elements written with the "t:" prefix count. Results
	/// are grouped by kind, not kept in document order: emails "a" and "c" with display name "b"
	/// give "::a::c::b". Elements with empty text are skipped, and XML with none of these tags
	/// gives an empty string. If an exception occurs, id keeps the caller's value and only a
	/// warning is logged.
	/// </summary>
	public static void ExtractText(string lookup, ref string id)
	{
		try
		{
			if (IsValidXml(lookup))
			{

				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(lookup);

				XmlNodeList lDisplayNames = xmlDoc.GetElementsByTagName("t:DisplayName");
				XmlNodeList lNames = xmlDoc.GetElementsByTagName("t:EmailAddress");
				XmlNodeList lItems = xmlDoc.GetElementsByTagName("t:ItemId");

				StringBuilder sB = new StringBuilder();
				if (lNames.Count > 0)
				{
					for(int x = 0; x < lNames.Count; x++)
					{
						if(lNames[x].InnerText.Length>0)
						{
							sB.Append("::" + lNames[x].InnerText);
						}
					}
				}
				if (lDisplayNames.Count > 0)
				{
					for (int x = 0; x < lDisplayNames.Count; x++)
					{
						if (lDisplayNames[x].InnerText.Length > 0)
						{
							sB.Append("::" + lDisplayNames[x].InnerText);
						}
					}
				}
				if (lItems.Count > 0)
				{
					for (int x = 0; x < lItems.Count; x++)
					{
						if (lItems[x].InnerText.Length > 0)
						{
							sB.Append("::" + lItems[x].InnerText);
						}
					}
				}
				id = sB.ToString();
			}
			else
			{
				id = lookup;
			}
		}
		catch(Exception ex)
		{
			Log.Warn(ex,"Unable to read ResolveNamesResult : {0}",ex.Message);
		}
	}

	/// <summary>
	/// Returns false for null, empty or unparsable text. Only XmlException is caught here.
	/// </summary>
	private static bool IsValidXml(string xmlString)
	{
		try
		{
			if (!string.IsNullOrEmpty(xmlString))
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xmlString);
				return true;
			}
			else
			{
				return false;
			}
		}
		catch (XmlException)
		{
			return false;
		}
	}

}

/*
 * Lists three SharePoint server releases with explicit values 2 through 4; each Description
 * attribute holds its display text.
 */
using System.ComponentModel;
using PoweredBy.Common.Extensions;
using PoweredBy.Domain.Common;

namespace PoweredBy.Domain.Common
{
	public enum SharePointVersion
	{
		[Description("SharePoint 2013")]
		SharePoint2013 = 2,

		[Description("SharePoint 2016")]
		SharePoint2016 = 3,

		[Description("SharePoint 2019")]
		SharePoint2019 = 4
	}
}

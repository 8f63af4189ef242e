/*
 * Plain data holder for a mail message's id, subject and date.
 */
using System;

namespace mireza.Common
{
	public class PartialMailEntry
	{
		public PartialMailEntry() { }
		
		public string Id { get; set; }
		public string Subject { get; set; }
		public DateTime Date { get; set; }
	}
}

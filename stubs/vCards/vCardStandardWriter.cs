// Stand-in for the vCards library: writes a vCard as vCard 3.0 text (RFC 2426). Empty values are
// left out; text values are escaped and long lines folded at 75 characters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace vCards
{
    public class vCardStandardWriter
    {
        public void Write(vCard card, TextWriter output)
        {
            Write(card, output, null);
        }

        public void Write(vCard card, TextWriter output, string charsetName)
        {
            if (card == null) throw new ArgumentNullException(nameof(card));
            if (output == null) throw new ArgumentNullException(nameof(output));

            var lines = new List<string> { "BEGIN:VCARD", "VERSION:3.0" };
            lines.Add("N:" + string.Join(";", new[] { card.FamilyName, card.GivenName, card.AdditionalNames, card.NamePrefix, card.NameSuffix }.Select(Escape)));
            lines.Add("FN:" + Escape(card.DisplayName ?? string.Join(" ", new[] { card.GivenName, card.FamilyName }.Where(s => !string.IsNullOrEmpty(s)))));

            var nicknames = card.Nicknames.Where(n => !string.IsNullOrEmpty(n)).ToList();
            if (nicknames.Count > 0) lines.Add("NICKNAME:" + string.Join(",", nicknames.Select(Escape)));
            if (!string.IsNullOrEmpty(card.Organization) || !string.IsNullOrEmpty(card.Department))
                lines.Add("ORG:" + Escape(card.Organization) + (string.IsNullOrEmpty(card.Department) ? "" : ";" + Escape(card.Department)));
            AddText(lines, "TITLE", card.Title);
            AddText(lines, "ROLE", card.Role);
            AddText(lines, "X-OFFICE", card.Office);
            if (card.BirthDate.HasValue) lines.Add("BDAY:" + card.BirthDate.Value.ToString("yyyy-MM-dd"));

            foreach (var a in card.DeliveryAddresses)
            {
                if (new[] { a.Street, a.City, a.Region, a.PostalCode, a.Country }.All(string.IsNullOrEmpty)) continue;
                var types = Types(a.AddressType);
                if (a.IsHome && !types.Contains("HOME")) types.Add("HOME");
                if (a.IsWork && !types.Contains("WORK")) types.Add("WORK");
                lines.Add("ADR" + TypeParam(types) + ":;;" + string.Join(";", new[] { a.Street, a.City, a.Region, a.PostalCode, a.Country }.Select(Escape)));
            }

            foreach (var e in card.EmailAddresses.Where(e => !string.IsNullOrEmpty(e.Address)))
            {
                var types = new List<string> { e.EmailType == vCardEmailAddressType.X400 ? "X400" : "INTERNET" };
                if (e.IsPreferred) types.Add("PREF");
                lines.Add("EMAIL" + TypeParam(types) + ":" + Escape(e.Address));
            }

            foreach (var p in card.Phones.Where(p => !string.IsNullOrEmpty(p.FullNumber)))
            {
                var types = Types(p.PhoneType);
                if (p.IsHome) types.Add("HOME");
                if (p.IsWork) types.Add("WORK");
                if (p.IsCellular) types.Add("CELL");
                if (p.IsCar) types.Add("CAR");
                if (p.IsFax) types.Add("FAX");
                if (p.IsVoice) types.Add("VOICE");
                if (p.IsPager) types.Add("PAGER");
                if (p.IsPreferred) types.Add("PREF");
                lines.Add("TEL" + TypeParam(types.Distinct().ToList()) + ":" + Escape(p.FullNumber));
            }

            foreach (var w in card.Websites.Where(w => !string.IsNullOrEmpty(w.Url)))
            {
                var types = new List<string>();
                if (w.IsPersonalSite || w.WebsiteType == vCardWebsiteTypes.Personal) types.Add("HOME");
                if (w.IsWorkSite || w.WebsiteType == vCardWebsiteTypes.Work) types.Add("WORK");
                lines.Add("URL" + TypeParam(types.Distinct().ToList()) + ":" + w.Url);
            }

            foreach (var n in card.Notes.Where(n => !string.IsNullOrEmpty(n.Text)))
            {
                lines.Add("NOTE:" + Escape(n.Text));
            }

            lines.Add("END:VCARD");
            foreach (var line in lines)
            {
                output.Write(Fold(line));
                output.Write("\r\n");
            }
        }

        private static void AddText(List<string> lines, string name, string value)
        {
            if (!string.IsNullOrEmpty(value)) lines.Add(name + ":" + Escape(value));
        }

        private static List<string> Types(Enum flags)
        {
            var result = new List<string>();
            foreach (Enum value in Enum.GetValues(flags.GetType()))
            {
                if (Convert.ToInt64(value) != 0 && flags.HasFlag(value))
                {
                    var name = value.ToString().ToUpperInvariant();
                    result.Add(name == "CELLULAR" ? "CELL" : name == "DOMESTIC" ? "DOM" : name == "INTERNATIONAL" ? "INTL" : name == "MESSAGINGSERVICE" ? "MSG" : name);
                }
            }
            return result;
        }

        private static string TypeParam(List<string> types)
        {
            return types.Count == 0 ? string.Empty : ";TYPE=" + string.Join(",", types);
        }

        private static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        private static string Fold(string line)
        {
            if (line.Length <= 75) return line;
            var sb = new StringBuilder(line.Substring(0, 75));
            for (int i = 75; i < line.Length; i += 74)
            {
                sb.Append("\r\n ").Append(line.Substring(i, Math.Min(74, line.Length - i)));
            }
            return sb.ToString();
        }
    }
}

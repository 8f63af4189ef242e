/*
 * Translates a category color number into the number of a matching Google color, returned as text.
 * The static constructor fills a table once, mapping each of 25 CategoryColor members to a
 * GoogleColor. Several source colors collapse onto one target (Black, Gray, DarkGray and DarkSteel
 * all become Grey), so the mapping cannot be reversed.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class ColorMapper
    {
        static readonly Dictionary<CategoryColor, GoogleColor> _translationMap = new Dictionary<CategoryColor, GoogleColor>();

        static ColorMapper()
        {
            _translationMap.Add(CategoryColor.Black, GoogleColor.Grey);
            _translationMap.Add(CategoryColor.Blue, GoogleColor.LightBlue);
            _translationMap.Add(CategoryColor.DarkBlue, GoogleColor.Blue);
            _translationMap.Add(CategoryColor.DarkGray, GoogleColor.Grey);
            _translationMap.Add(CategoryColor.DarkGreen, GoogleColor.Green);
            _translationMap.Add(CategoryColor.DarkMaroon, GoogleColor.Pink);
            _translationMap.Add(CategoryColor.DarkOlive, GoogleColor.Green);
            _translationMap.Add(CategoryColor.DarkOrange, GoogleColor.Peach);
            _translationMap.Add(CategoryColor.DarkPeach, GoogleColor.Peach);
            _translationMap.Add(CategoryColor.DarkPurple, GoogleColor.Purple);
            _translationMap.Add(CategoryColor.DarkRed, GoogleColor.Red);
            _translationMap.Add(CategoryColor.DarkSteel, GoogleColor.Grey);
            _translationMap.Add(CategoryColor.DarkTeal, GoogleColor.Teal);
            _translationMap.Add(CategoryColor.DarkYellow, GoogleColor.Yellow);
            _translationMap.Add(CategoryColor.Gray, GoogleColor.Grey);
            _translationMap.Add(CategoryColor.Green, GoogleColor.LightGreen);
            _translationMap.Add(CategoryColor.Maroon, GoogleColor.Pink);
            _translationMap.Add(CategoryColor.Olive, GoogleColor.LightGreen);
            _translationMap.Add(CategoryColor.Orange, GoogleColor.Peach);
            _translationMap.Add(CategoryColor.Peach, GoogleColor.Peach);
            _translationMap.Add(CategoryColor.Purple, GoogleColor.Purple);
            _translationMap.Add(CategoryColor.Red, GoogleColor.Red);
            _translationMap.Add(CategoryColor.Steel, GoogleColor.LightBlue);
            _translationMap.Add(CategoryColor.Teal, GoogleColor.Teal);
            _translationMap.Add(CategoryColor.Yellow, GoogleColor.Yellow);
        }

        /// <summary>
        /// All state is static; instances carry nothing, and GetGoogleColor needs no instance.
        /// </summary>
        public ColorMapper()
        {

        }

        /// <summary>
        /// The int is cast to CategoryColor and looked up; a number with no table entry throws
        /// KeyNotFoundException, which the catch turns into null. A hit returns the GoogleColor's
        /// underlying int as a decimal string, so CategoryColor.Teal yields the number of
        /// GoogleColor.Teal as text, not the word "Teal".
        /// </summary>
        public static string GetGoogleColor(int colorIndex)
        {
            try
            {
                int? enumIndex = (int)_translationMap[(CategoryColor)colorIndex];

                return enumIndex.ToString();
            }
            catch
            {
                return null;
            }
        }
    }
}

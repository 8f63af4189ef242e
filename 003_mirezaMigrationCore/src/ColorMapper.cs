/*
 * Turns a category color index into a Google color code through a fixed lookup table that the
 * static constructor fills once.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class ColorMapper
    {
        /// <summary>
        /// Several source colors share one Google color: Black, DarkGray, DarkSteel and Gray all
        /// map to Grey. The table therefore cannot be inverted.
        /// </summary>
        private static Dictionary<CategoryColor, GoogleColor> _colorDictionary;

        /// <summary>
        /// The table has 25 distinct keys; because Dictionary.Add throws on a duplicate key, adding
        /// a key twice would make the type fail to initialise.
        /// </summary>
        static ColorMapper()
        {
            _colorDictionary = new Dictionary<CategoryColor, GoogleColor>();
            _colorDictionary.Add(CategoryColor.Black, GoogleColor.Grey);
            _colorDictionary.Add(CategoryColor.Blue, GoogleColor.LightBlue);
            _colorDictionary.Add(CategoryColor.DarkBlue, GoogleColor.Blue);
            _colorDictionary.Add(CategoryColor.DarkGray, GoogleColor.Grey);
            _colorDictionary.Add(CategoryColor.DarkGreen, GoogleColor.Green);
            _colorDictionary.Add(CategoryColor.DarkMaroon, GoogleColor.Pink);
            _colorDictionary.Add(CategoryColor.DarkOlive, GoogleColor.Green);
            _colorDictionary.Add(CategoryColor.DarkOrange, GoogleColor.Peach);
            _colorDictionary.Add(CategoryColor.DarkPeach, GoogleColor.Peach);
            _colorDictionary.Add(CategoryColor.DarkPurple, GoogleColor.Purple);
            _colorDictionary.Add(CategoryColor.DarkRed, GoogleColor.Red);
            _colorDictionary.Add(CategoryColor.DarkSteel, GoogleColor.Grey);
            _colorDictionary.Add(CategoryColor.DarkTeal, GoogleColor.Teal);
            _colorDictionary.Add(CategoryColor.DarkYellow, GoogleColor.Yellow);
            _colorDictionary.Add(CategoryColor.Gray, GoogleColor.Grey);
            _colorDictionary.Add(CategoryColor.Green, GoogleColor.LightGreen);
            _colorDictionary.Add(CategoryColor.Maroon, GoogleColor.Pink);
            _colorDictionary.Add(CategoryColor.Olive, GoogleColor.LightGreen);
            _colorDictionary.Add(CategoryColor.Orange, GoogleColor.Peach);
            _colorDictionary.Add(CategoryColor.Peach, GoogleColor.Peach);
            _colorDictionary.Add(CategoryColor.Purple, GoogleColor.Purple);
            _colorDictionary.Add(CategoryColor.Red, GoogleColor.Red);
            _colorDictionary.Add(CategoryColor.Steel, GoogleColor.LightBlue);
            _colorDictionary.Add(CategoryColor.Teal, GoogleColor.Teal);
            _colorDictionary.Add(CategoryColor.Yellow, GoogleColor.Yellow);
        }

        public static string GetGoogleColor(int colorIndex)
        {
            try
            {
                // Casting the int does not check it against the enum. Any index that is not one of
                // the 25 keys throws KeyNotFoundException, which the catch below handles.
                GoogleColor googleColor = _colorDictionary[(CategoryColor)colorIndex];
                // Returns the numeric value of the Google color as decimal text, not its name.
                return (((int)googleColor).ToString());
            }
            catch
            {
                // Unmapped indexes yield null rather than an exception, so callers must handle a
                // missing color.
                return null;
            }
        }
    }
}

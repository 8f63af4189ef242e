namespace mireza.Migration.Core
{
    /// <summary>
    /// Colours of Outlook categories, numbered as Outlook numbers them (the colour index of a
    /// ColoredCategory); the named web colours after DarkMaroon are the extra colours of the
    /// category mapping.
    /// </summary>
    public enum CategoryColor
    {
        None = -1,
        Red = 0,
        Orange = 1,
        Peach = 2,
        Yellow = 3,
        Green = 4,
        Teal = 5,
        Olive = 6,
        Blue = 7,
        Purple = 8,
        Maroon = 9,
        Steel = 10,
        DarkSteel = 11,
        Gray = 12,
        DarkGray = 13,
        Black = 14,
        DarkRed = 15,
        DarkOrange = 16,
        DarkPeach = 17,
        DarkYellow = 18,
        DarkGreen = 19,
        DarkTeal = 20,
        DarkOlive = 21,
        DarkBlue = 22,
        DarkPurple = 23,
        DarkMaroon = 24,
        MistyRose = 25,
        SaddleBrown = 26,
        SeaGreen = 27,
        SlateBlue = 28
    }

    /// <summary>
    /// Google Calendar event colours by their colour id (1 to 11).
    /// </summary>
    public enum GoogleColor
    {
        LightBlue = 1,
        LightGreen = 2,
        Purple = 3,
        Pink = 4,
        Yellow = 5,
        Peach = 6,
        Teal = 7,
        Grey = 8,
        Blue = 9,
        Green = 10,
        Red = 11
    }
}

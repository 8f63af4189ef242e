namespace PoweredBy.BA.Utilities
{
    public static class PostgrePortCheckerUtil
    {
        /// <summary>
        /// Accepts only integer text from 1025 through 65534; "1024", "65535", "abc" and null all
        /// return false.
        /// </summary>
        public static bool Check(string portValueString)
        {
            if (int.TryParse(portValueString, out int portValue) &&
                portValue > 0 &&
                portValue > 1024 &&
                portValue < 65535)
            {
                return true;
            }

            return false;
        }
    }
}

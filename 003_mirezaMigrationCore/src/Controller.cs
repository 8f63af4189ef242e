/*
 * Holds a single static Stop flag that every part of the process reads and sets in common.
 */
using mireza.Migration.Core;

namespace mireza.Migration.Core
{
    public class Controller
    {
        private static bool _Stop;

        public static bool Stop
        {
            get { return _Stop; }
            set { _Stop = value; }
        }
    }
}

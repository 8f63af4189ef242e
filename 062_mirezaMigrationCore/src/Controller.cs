/*
 * Holds a single process-wide static Stop flag that any code can set.
 */
namespace mireza.Migration.Core
{
    public class Controller
    {
        #region Properties

        public static bool Stop { get; set; }

        #endregion
    }
}

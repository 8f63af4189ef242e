namespace mireza.Common.Database
{
    /// <summary>
    /// This is to make this class testable only
    /// </summary>
    public class DbKeyHelperTestWrapper
    {
        public DbKeyHelperTestWrapper()
        {
        }
    
        /// <summary>
        /// Exposes DbKeyHelper.GetKey through a public instance type.
        /// </summary>
        public static string GetKey()
        {
            return DbKeyHelper.GetKey();
        }
    }
}

/*
 * Holds a drive file mapping's destination id and saves it through the base class, built with an
 * empty user id.
 */
namespace mireza.Migration.Core
{
    public class InternalDriveFileMapping : InternalBase
    {
        #region Public Constructors

        public InternalDriveFileMapping(Configuration configuration) : base(configuration, string.Empty)
        {
        }
        #endregion

        #region Public Methods      
        public string DestinationId { get; set; }

        /// <summary>
        /// Always calls the base save with true.
        /// </summary>
        public override bool Save()
        {
            return base.Save(true);
        }
        #endregion
    }

}

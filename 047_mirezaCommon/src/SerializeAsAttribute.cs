using System;

namespace mireza.Common
{
    /// <summary>
    ///     Used to specify custom serialization of default properties
    /// </summary>
    public class SerializeAsAttribute : Attribute
    {
        private SerializeAsType _asType;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SerializeAsAttribute" /> class.
        /// </summary>
        /// <param name="asType">
        ///     Type of as.
        /// </param>
        public SerializeAsAttribute(SerializeAsType asType)
        {
            AsType = asType;
        }

        /// <summary>
        ///     Gets or sets the <see cref="SerializeAsType" />
        /// </summary>
        public SerializeAsType AsType { get => _asType; set => _asType = value; }
    }
}

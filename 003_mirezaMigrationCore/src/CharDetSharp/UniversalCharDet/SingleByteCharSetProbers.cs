/*
 * Declares one prober per single-byte code page. Each subclass only hands its fixed sequence model
 * from Model.SequenceModel to the SingleByteCharSetProber base constructor. All detection
 * behaviour therefore lives in the base, and the classes differ solely in the model they load.
 */
namespace CharDetSharp.UniversalCharDet
{
    public class Ibm855CharSetProber : SingleByteCharSetProber
    {
        public Ibm855CharSetProber() : base(Model.SequenceModel.Ibm855Model)
        {
        }
    }

    public class Ibm866CharSetProber : SingleByteCharSetProber
    {
        public Ibm866CharSetProber() : base(Model.SequenceModel.Ibm866Model)
        {
        }
    }

    public class Koi8RCharSetProber : SingleByteCharSetProber
    {
        public Koi8RCharSetProber() : base(Model.SequenceModel.Koi8rModel)
        {
        }
    }

    public class Latin2CharSetProber : SingleByteCharSetProber
    {
        public Latin2CharSetProber() : base(Model.SequenceModel.Latin2Model)
        {
        }
    }

    public class Latin5BulgarianCharSetProber : SingleByteCharSetProber
    {
        /// <summary>
        /// Takes Latin5BulgarianModel rather than the Latin5Model used by Latin5CharSetProber
        /// below, so the two probers share a code-page name but load different models.
        /// </summary>
        public Latin5BulgarianCharSetProber() : base(Model.SequenceModel.Latin5BulgarianModel)
        {
        }
    }

    public class Latin5CharSetProber : SingleByteCharSetProber
    {
        public Latin5CharSetProber() : base(Model.SequenceModel.Latin5Model)
        {
        }
    }

    public class Latin7CharSetProber : SingleByteCharSetProber
    {
        public Latin7CharSetProber() : base(Model.SequenceModel.Latin7Model)
        {
        }
    }

    public class MacCyrillicCharSetProber : SingleByteCharSetProber
    {
        public MacCyrillicCharSetProber() : base(Model.SequenceModel.MacCyrillicModel)
        {
        }
    }
}

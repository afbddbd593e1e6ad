using System.IO;
using System.Text;

namespace MassCommon.Types
{
    /// <summary>
    /// This subclass is necessary since StringWriter does not set its Encoding to UTF-8 by default
    /// </summary>
    internal class StringWriterUtf8 : StringWriter
    {
        /// <summary>
        /// Writers over this, such as XmlWriter, then declare utf-8 instead of utf-16.
        /// </summary>
        public override Encoding Encoding => Encoding.UTF8;
    }
}

/*
 * Reports UTF-8 as its Encoding, so XML written through it declares utf-8, not utf-16.
 */
using System.IO;
using System.Text;

namespace MelriTro.SharedInfra.Services
{
    public sealed class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding
        {
            get
            {
                return Encoding.UTF8;
            }
        }
    }
}

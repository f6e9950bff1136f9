/*
 * Plain data holder pairing a key string with a dictionary of string-to-string image entries.
 */
using System.Collections.Generic;

namespace Talberen.Composer
{
    public class ComposerImages
    {
        public string key { get; set; }
        public Dictionary<string,string> images { get; set; }
    }
}

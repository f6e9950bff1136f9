using System;
using System.ComponentModel;
using MelriTro.Solution.Properties;

namespace Talberen.Solution
{
    /// <summary>
    /// Gives each object a fresh GUID, and defines equality and hash code by that GUID alone.
    /// </summary>
    public class GuidIdentifiableCommon
    {
        private Guid id;
        public GuidIdentifiableCommon()
        {
            id = Guid.NewGuid();
        }
        /// <summary>
        /// Gets the unique ID of this Talberen Solution object.
        /// Solution objects have this ID for their entire lifetime.
        /// </summary>
        [Browsable(false)]
        public Guid Id
        {
            get { return id; }
            // The setter lets a deserializer restore the saved ID. If the ID changes while the
            // object sits in a hashed collection, the object can no longer be found.
            set { id = value; }
        }

        public override bool Equals(object obj)
        {
            bool equals = false;
            if (obj is GuidIdentifiableCommon)
            {
                // Any two objects with the same ID are equal, even objects of different
                // subclasses.
                equals = ((GuidIdentifiableCommon)obj).id.Equals(this.id);
            }
            return equals;
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }
}

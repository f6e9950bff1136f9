/*
 * Orders users by display name without regard to case, where each operand is either a string or an
 * IList that holds the name at index 1.
 */
using System.Collections;

namespace MelriTro.WF
{
    internal class UserDisplayNameComparer : IComparer
    {
        #region IComparer Members

        public int Compare(object x, object y)
        {
            string xString = null;
            string yString = null;

            if (x is IList)
            {
                IList xList = (IList)x;

                xString = (string)xList[1];
            }
            else
            {
                xString = (string)x;
            }

            if (y is IList)
            {
                IList yList = (IList)y;

                yString = (string)yList[1];
            }
            else
            {
                yString = (string)y;
            }

            // For example, a list with "Bob" at index 1 compared with "alice" compares "bob" with
            // "alice" and gives a positive result. A null operand throws NullReferenceException.
            return xString.ToLower().CompareTo(yString.ToLower());
        }
        #endregion
    }

}

/*
 * Wraps three static SVUtility helpers as extension methods on object, nullable DateTime and
 * XmlDocument. Each one passes its receiver and arguments to the SVUtility method of the same name
 * and returns that method's result unchanged.
 */
using System;
using System.Collections;
using System.Xml;
using MelriTro.Workflow;

namespace MelriTro.WF.Extensions
{
    /// <summary>
    /// SVUtility's helpers in extension form, as the form control services call them.
    /// </summary>
    public static class SVUtilityExtensions
    {
        public static string SafeToString(this object o)
        {
            return SVUtility.SafeToString(o);
        }

        public static string GetUtcFormatTime(this DateTime? utcTime)
        {
            return SVUtility.GetUtcFormatTime(utcTime);
        }

        /// <summary>
        /// This returns nothing, so any result can only come back through the ArrayLists passed in,
        /// which are handed over in the same order.
        /// </summary>
        public static void UpdateRepeatingSectionsList(this XmlDocument theXmlDocument, XmlNamespaceManager theManager,
                        ArrayList repeatingSections, ArrayList theIndexedList, ArrayList theUnindexedList, string theTestXPath)
        {
            SVUtility.UpdateRepeatingSectionsList(theXmlDocument, theManager, repeatingSections, theIndexedList, theUnindexedList, theTestXPath);
        }
    }
}

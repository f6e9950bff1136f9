/*
 * Set contract on top of IList. Add and AddAll return bool, and First returns an object.
 */
using System.Collections;

namespace Talberen.ralneDor.ApplicationPages.Common.SchedulerCollection
{
	public interface ISet : IList
	{
		bool Add(object obj);

		bool AddAll(ICollection c);

		object First();
	}
}

/*
 * Adds a TailSet query to ISet. It takes a limit object and returns another sorted set.
 */
namespace Talberen.ralneDor.ApplicationPages.Common.SchedulerCollection
{
	public interface ISortedSet : ISet
	{
		ISortedSet TailSet(object limit);
	}
}

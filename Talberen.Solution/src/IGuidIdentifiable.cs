/*
 * Base contract for types identified by a read-only GUID Id.
 */
namespace Talberen.Solution
{
	public interface IGuidIdentifiable
	{
		System.Guid Id { get; } 
	}
}

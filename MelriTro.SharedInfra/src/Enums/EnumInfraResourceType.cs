/*
 * WebServer 0, SQL 1, Queue 2, Worker 4 and Scheduler 5, with no member for 3.
 */
namespace MelriTro.SharedInfra.Enums
{
	public enum EnumInfraResourceType
	{
		WebServer,
		SQL,
		Queue,
		Worker=4,
		Scheduler
	}
}

/*
 * Three-level tree for listing solutions: a teamspace holds libraries, each library holds
 * solutions, and every level carries a string id and name.
 */
using System.Collections.Generic;

namespace MelriTro.SharedInfra.Models.FR
{
    public class Solutions
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

	public class SolutionLibrary
	{
		public string Id { get; set; }
		public string Name { get; set; }
        public List<Solutions> Solution { get; set; }
    }

    public class SolutionTeamspace
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<SolutionLibrary> Library { get; set; }
    }

    

}

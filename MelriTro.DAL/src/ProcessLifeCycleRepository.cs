using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL.Repositories;
using System.Data.SqlClient;
using System.Data.Entity;
namespace MelriTro.DAL
{
    public class ProcessLifeCycleRepository : Repository<ProcessLifeCycle>, IProcessLifeCycleRepository
    {
        public ProcessLifeCycleRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }

        //Function to create new Record or update existing row based on criteria
        public void AddUpdateprocessLifeCycle(ProcessLifeCycle processLifeCycle)
        {
          
            //getting current Running process's activity route
       string route = string.Join(",",
         context.ASSIGNMENT_LifeCycle.Where(x => x.ProcessId == processLifeCycle.ProcessId).OrderByDescending(x => x.CompletedDate).Select(p => p.InternalTag.ToString()));
            // checking duplicate records 
            var checkPLC = context.ProcessLifeCycle.Where(x => x.DefId == processLifeCycle.DefId && x.Route == route).FirstOrDefault();
            // A row is keyed by definition id plus exact route, so each distinct route of a
            // definition gets one row.
            if (checkPLC == null)//insert if duplicate does not exists 
            {
                //Getting Record for internal tracking
                processLifeCycle.ID = Guid.NewGuid();
                // The stored route lists the process's activity tags from latest to earliest
                // completion, joined by commas, e.g. "C,B,A".
                processLifeCycle.Route = route;

                context.ProcessLifeCycle.Add(processLifeCycle);
                context.SaveChanges();
            }
            else //update existing record
            {
                //update route and route weightage
                checkPLC.Route = route;
                //route weightage recalculated
                checkPLC.RouteWeightage = checkPLC.RouteWeightage + 1;

                //mean calculation
                double iMicroMean = checkPLC.ProcessTime;
                // This keeps a running mean over the runs: a new row starts at weightage 0 with
                // one run, so the route has now run weightage + 1 times and each run counts equally.
                checkPLC.ProcessTime = checkPLC.ProcessTime + (processLifeCycle.ProcessTime - checkPLC.ProcessTime) / (checkPLC.RouteWeightage + 1);
                //variance Calclation
                double n = checkPLC.RouteWeightage + 1;
                // The old variance is used here as stored. n is two above the updated weightage.
                double i_tmp = checkPLC.Variance;
                double i_cb = Math.Pow((processLifeCycle.ProcessTime - iMicroMean), 2);
                // For example, n = 3, variance 4 and a deviation of 10 from the old time give 0.75
                // * (16 + 100 / 4) = 30.75.
                double iVariance = (n / (n + 1)) * (i_tmp + (i_cb / (n + 1)));
                checkPLC.Variance = iVariance;
                checkPLC.StandardDeviation = Math.Sqrt(iVariance);
                // Marking the row as modified makes SaveChanges write every column of the row.
                context.Entry(checkPLC).State = EntityState.Modified;
                context.SaveChanges();
            }
        }

        /// <summary>
        /// GetProcessLifeCycleView
        /// </summary>
        /// <param name="ProcessId"></param>
        /// <param name="SolutionId"></param>
        /// <param name="procdefid"></param>
        /// <returns></returns>
        public async Task<ProcessLifeCycle> GetProcessLifeCycleView(Guid ProcessId, Guid SolutionId, Guid procdefid)
        {
            ProcessLifeCycle processLifeCycle = null;
            DbSet<ProcessLifeCycle> processlifedata = context.ProcessLifeCycle;

            var processLifecycleList = processlifedata.Where(x => x.SolutionId == SolutionId).ToList();
            if (processLifecycleList != null && processLifecycleList.Count > 0)
            {
                //processlifecycle list from excacutedprocesses(runnnining)
                var parent = context.ASSIGNMENT_LifeCycle.Where(x => x.ProcessId == ProcessId)
                        .OrderByDescending(x => x.CompletedDate).ToList();

                //concatinate running process's  activity pattern
                string currentRoute = string.Join(",", parent.Select(p => p.InternalTag.ToString()));
                //getting equal ProcessLity Cycle Record if route  equal found
                //EARLIER PROCESSLIFECYCLE[From tables]
                processLifeCycle = processLifecycleList.Where(x => x.Route.EndsWith(currentRoute)).OrderByDescending(x => x.RouteWeightage).FirstOrDefault();
                // Routes are stored latest-first, so EndsWith matches earlier runs whose oldest
                // steps equal this process's steps so far. The most frequent of those routes wins.
                // With no recorded assignments the route is empty, and every row of the solution
                // matches.
                if (processLifeCycle != null)
                {
                    // The process row is taken to exist here. A missing row would throw on the
                    // next line.
                    var ProcesssIns = context.WFProcess.Where(x => x.ID == ProcessId).Select(x => new { x.Name, x.CreationDate }).FirstOrDefault();//running process data
                    //Assigning running Process names 
                    processLifeCycle.CompletionDate = ProcesssIns.CreationDate.AddSeconds(processLifeCycle.ProcessTime);
                    // These values are written onto a tracked entity, so a later SaveChanges on
                    // this context would store them in the matched row.
                    processLifeCycle.CreationDate = ProcesssIns.CreationDate;
                    processLifeCycle.ProcessName = ProcesssIns.Name;
                    processLifeCycle.ProcessId = ProcessId;
                    processLifeCycle.SolutionId = SolutionId;

                    DbSet<AssignmentViewLifeCycle> pLC = context.AssignmentViewLifeCycle;
                    var lifecyclevar = pLC.Where(x => x.ProcDefID == procdefid && x.ProcessId == ProcessId).OrderByDescending(x => x.CompletedDate).ToList();
                    processLifeCycle.Assignments = lifecyclevar;

                    //storing the future assignments
                    var futureAssignments = await GetFutureAssignmentsforViewLifeCycle(ProcessId, SolutionId);
                    processLifeCycle.FurtureAssignments = futureAssignments;
                }
            }
            //return particular row of datatable id not returns null
            return processLifeCycle;
        }


        public async Task<ICollection<AssignmentViewLifeCycle>> GetFutureAssignmentsforViewLifeCycle(Guid ProcessId, Guid SolutionId)
        {
            // Both ids are passed as SQL parameters to the stored procedure, not built into the
            // command text.
            var result = await context.Database.SqlQuery<AssignmentViewLifeCycle>("exec GetFutureAssignmentsforViewLifeCycle @ProcessId, @SolutionId",
                      new SqlParameter("@ProcessId", ProcessId),
                      new SqlParameter("@SolutionId", SolutionId)
                      ).ToListAsync();

            return result;
        }
    }
}

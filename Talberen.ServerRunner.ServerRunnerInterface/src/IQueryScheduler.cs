/*
 * Declares the contract a query scheduler exposes to callers: starting, stopping and standby,
 * scheduling, updating and deleting jobs described as XML strings with query files as raw bytes,
 * and per-user job listing and logs, plus an enum of scheduler column names.
 */
using System;
using System.Data;
using System.CodeDom;

namespace Talberen.ServerRunner.ServerRunnerInterface
{
    public interface IQueryScheduler
    {
        string SapTrace { get; }
        string Version { get;}
        void Stop();
        void Standby();
        void Start();
        String ScheduleJob(string jInfoAsXMl, Byte[] queryFileBytes, string appOptionsAsXML, DataTable pdtblFieldsAuth);
        void UpdateJob(string jInfoAsXMl, DataTable pdtblFieldsAuth);
        void DeleteJob(string jInfoAsXMl);
        string[] ListAllJobsForUserAsJobInfoXMLs(string userName);
        DataSet GetQueryLogForUser(string userName);
        /// <summary>
        /// Takes the same inputs as ScheduleJob plus one extra flag, and also returns a string.
        /// </summary>
        String RunNow(string jInfoAsXMl, Byte[] queryFileBytes, string appOptionsAsXML, DataTable pdtblFieldsAuth, bool pblnIsRalneDor);
        void Ping();
    }

    public enum SchedulerColumns
    {
        QueryfileName,
        DatafileName,
        ScheduleTime,
        LastRunTime,
        NextRuntime,
        Email,
        Edit,
        Delete,
        TaskName,
        ConnStr,
        UserName,
    }
}

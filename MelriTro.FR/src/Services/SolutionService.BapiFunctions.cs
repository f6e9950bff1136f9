/*
 * Builds function lists for one or several BAPI names, and stores script files for a library in
 * FR_MetaInfo_ScriptFiles. For the function lists, each name gets its own FinxContext and is
 * passed to GetFunctionListAsync on a new SolutionService, and the result is wrapped in a
 * successful ServiceResponse. CreateOrUpdateScriptFile adds or updates a script from Base64 data
 * the caller supplies. CreateScriptFile writes a stub C# class named from a title. Both script
 * methods commit their changes through the supplied context's SaveChangesAsync.
 */
using AutoMapper;
using MelriTro.SharedInfra.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelriTro.SharedInfra;
using System.Runtime.InteropServices;
using System.Data.SqlTypes;
using MelriTro.DAL;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.DAL.Entities;
using System.Threading.Tasks;
using System.Web.UI;

namespace MelriTro.FR.Services
{
    public partial class SolutionService : ISolutionService
    {

    /// <summary>
    /// Returns one FunctionInfo per name, in input order, and an empty array gives an empty list.
    /// The names are processed one after another, each with a fresh context, and the response is
    /// always marked successful.
    /// </summary>
    public async Task<ServiceResponse<FunctionList>> GetFunctionListforMultipleBapi(string[] bapinameArray)
          {
            SolutionService sol = new SolutionService();
            ServiceResponse<FunctionList> rslt = null;
            FunctionList objLists = new FunctionList();
            objLists.Functions = new List<FunctionInfo>();

            for (int i = 0; i < bapinameArray.Length; i++)
            {
                string bapiname = bapinameArray[i];
                FinxContext finxContext = new FinxContext(bapiname);
                FunctionInfo functionList = await sol.GetFunctionListAsync(bapiname, finxContext);
                objLists.Functions.Add(functionList);
            }
            rslt = new ServiceResponse<FunctionList>(objLists, true);
            return rslt;
}


    /// <summary>
    /// Single-name form of the method above, with the same context-per-name pattern.
    /// </summary>
    public async Task<ServiceResponse<FunctionInfo>> GetFunctionList(string bapiname)
          {
            FinxContext finxContext = new FinxContext(bapiname);
            SolutionService sol = new SolutionService();
            var r = await sol.GetFunctionListAsync(bapiname, finxContext);
            ServiceResponse<FunctionInfo> rslt = new ServiceResponse<FunctionInfo>(r, true);
            return rslt;
        }
    public async Task CreateOrUpdateScriptFile(Guid LibraryId, ScriptFileInfo fileinfo, FinxContext finxContext)
    {
        string path = Constants.Solution_LibraryBasePath;
        // SingleOrDefault throws if more than one row shares this library and file name, whereas
        // CreateScriptFile uses FirstOrDefault for the same kind of lookup.
        FR_MetaInfo_ScriptFiles script = finxContext.FinxDax.dmFastReportFI.FR_MetaInfo_ScriptFiles.AsQueryable().SingleOrDefault(x => x.LibraryId == LibraryId && x.FileName == fileinfo.fileName);
        if (script == null)
        {
            script = new FR_MetaInfo_ScriptFiles();
            script.ID = Guid.NewGuid();
            script.CreatedAt = DateTime.UtcNow;
            script.LibraryId = LibraryId;
            script.IsDefaultFile = false;
            script.FileName = fileinfo.fileName;
            script.ScriptPath = path;
            // fileData must be valid Base64, or Convert.FromBase64String throws before the row is
            // added. The decoded bytes are then re-encoded with BCEncoder for storage.
            script.ScriptFile = BCEncoder.EncodeToBase64String(Convert.FromBase64String(fileinfo.fileData));
            script.UpdatedAt = DateTime.UtcNow;


            finxContext.FinxDax.dmFastReportFI.FR_MetaInfo_ScriptFiles.Add(script);

        }
        else
        {
            script.UpdatedAt = DateTime.UtcNow;
            script.ScriptFile = BCEncoder.EncodeToBase64String(Convert.FromBase64String(fileinfo.fileData));

            finxContext.FinxDax.dmFastReportFI.FR_MetaInfo_ScriptFiles.Update(script);

        }

        // Neither the add nor the update reaches the database until this save.
        await finxContext.FinxDax.SaveChangesAsync();

    }

    public async Task<ServiceResponse<ScriptFileInfo>> CreateScriptFile(Guid LibraryId, string Title, FinxContext finxContext)
    {
        ServiceResponse<ScriptFileInfo> rslt = null;
        ScriptFileInfo ret = new ScriptFileInfo();
        string path = Constants.Solution_LibraryBasePath;
        // The name is fixed per library, the library id followed by "_script.cs", so repeated
        // calls find the same row.
        var fileName = LibraryId.ToString() + "_script.cs";
        FR_MetaInfo_ScriptFiles script = finxContext.FinxDax.dmFastReportFI.FR_MetaInfo_ScriptFiles.AsQueryable().FirstOrDefault(x => x.LibraryId == LibraryId && x.FileName == fileName);
        if (script == null)
        {
            script = new FR_MetaInfo_ScriptFiles();
            script.ID = Guid.NewGuid();
            script.CreatedAt = DateTime.UtcNow;
            script.LibraryId = LibraryId;
            script.IsDefaultFile = false;
            script.FileName = fileName;
            script.ScriptPath = path;
            // The title becomes the class name after escaping. Each backslash turns into four, and
            // each double or single quote gets a backslash before it, so a"b becomes a\"b. A null
            // title throws here.
            script.ScriptFile = BCEncoder.EncodeToBase64String(Encoding.UTF8.GetBytes(
                @"using System;
using System.Collections;
using System.Windows.Forms;
using FastReport;
using FastReport.Utils;
using FastReport.Data;

namespace FastReport
{
public class " + Title.Replace(@"\", @"\\\\").Replace("\"", "\\\"").Replace("'", "\\'") + @"
{
}
}
"));
            script.UpdatedAt = DateTime.UtcNow;

            finxContext.FinxDax.dmFastReportFI.FR_MetaInfo_ScriptFiles.Add(script);

        }
        else
        {
            // An existing row is marked not removed and saved in up to three attempts. Each
            // attempt waits DbSqlDelayInMilliseconds times 100 first. Exceptions are swallowed, so
            // three failed attempts go unreported.
            script.IsRemoved = false;
            for (int i = 0; i < 3; i++)
            {
                await Task.Delay((int)Constants.DbSqlDelayInMilliseconds * 100);
                try
                {
                    finxContext.FinxDax.dmFastReportFI.FR_MetaInfo_ScriptFiles.Update(script);
                    await finxContext.FinxDax.SaveChangesAsync();
                    break;
                }
                catch
                {
                   
                }

            }
            

        }

       
        // After a short wait the context is saved again. For a new row this is its only save.
        await Task.Delay((int)Constants.DbSqlDelayInMilliseconds * 20);

        await finxContext.FinxDax.SaveChangesAsync();


        ret.scriptName = script.FileName;
        ret.scriptPath = path;
        // functionType is always the string "true".
        ret.functionType = "true";
        rslt = new ServiceResponse<ScriptFileInfo>(ret, true);
        return rslt;
    }
}
}

/*
 * Generates sequential names from stored templates and also lists, saves, updates and deletes
 * those templates through INameTemplateRepository. MakeNameFromTemplate records the scope and
 * calls newName. newName loops through getNameTemplate, parseName, makeName and
 * updateNameTemplate1. parseName cuts the template into segments and fills each one from a slice
 * of the last value. makeName then increments the rightmost counters, refreshes the date segments
 * and concatenates the result. All of these steps share per-instance fields (template, last value,
 * timestamp, segment list), so each call overwrites the state of the previous one.
 */
using AutoMapper;

using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Models;

namespace MelriTro.Workflow.Services
{
    /// <summary>
    /// The instance carries the working state of the name currently being generated, so a name
    /// generation must run start to finish before another one begins on the same object.
    /// </summary>
    public class SVNameGenService : ISVNameGenService
    {
        private readonly ILogger<SVNameGenService> Logger = null;
        private readonly ILoggerFactory logger_factory = null;
        /// <summary>
        /// One template segment: either literal text or a key, with its width in characters and its
        /// current text taken from the last value.
        /// </summary>
        internal class tDesc
        {
            internal tDescType _type;
            /// <summary>
            /// For a constant this is the whole segment length; for a key it is the segment length
            /// minus the leading '%'.
            /// </summary>
            internal int _length;
            internal string _curValue;
            internal tDesc() { }
            public override string ToString()
            {
                return "tDesc: type: " + _type.ToString() + ", length: " + _length.ToString() + ", value: " + _curValue;
            }
        }
        internal enum tDescType
        {
            Constant,
            Alpha,
            Year,
            Month,
            Numeric,
            Quarter,
            Day
        }
        internal enum tTemplateType
        {
            None,
            Solution,
            App,
            Global
        }
        //
        private string _template = null;
        private string _templateName = null;
        private int _typeid = 0;
        private string _lastValue = null;
        /// <summary>
        /// Timestamp read together with the template and handed back to the repository update; a
        /// zero saved-row count makes newName re-read and try again.
        /// </summary>
        private SqlBinary _timeStamp;
        /// <summary>
        /// Holds tDesc segments in template order; parseName clears and fills it, and makeName
        /// walks it backwards and then forwards.
        /// </summary>
        private ArrayList _descList = new ArrayList();
        /// <summary>
        /// Calendar month on which the fiscal year begins (1 to 12); makeName refreshes it from
        /// configuration on every call.
        /// </summary>
        private int _fiscalMonthStart = 1;
        private readonly INameTemplateRepository nameTemplateRepo;
        private readonly ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl = null;
        public FinxContext finxContext;
        private Guid? SolutionID;
        private Guid? TeamSpaceID;
        /// <summary>
        /// Row id reported by the repository with the template; it is stored but not passed to the
        /// update.
        /// </summary>
        long _id = -1;
        public SVDateTime _svDT;

        public SVNameGenService(ILogger<SVNameGenService> Logger, FinxContext finxContext, INameTemplateRepository nameTemplateRepo, ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl, ILoggerFactory loggerFactory)
        {
            this.finxContext = finxContext;
            this.Logger = Logger;
            logger_factory = loggerFactory;
            this.nameTemplateRepo = nameTemplateRepo;
            this.configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;
            // Supplies the localized "now" that makeName uses for year, month, quarter and day
            // segments.
            _svDT = new SVDateTime(logger_factory);
        }

        /// <summary>
        /// Replaces the context that supplies tenant, teamspace and configuration for every later
        /// call.
        /// </summary>
        public void setfinxContext(FinxContext finxContext)
        {
            this.finxContext = finxContext;
        }

        /// <summary>
        /// Reads "FiscalYearStart" from configuration, defaulting to "01" when it is null or empty.
        /// A value that does not parse, or that falls outside 1 to 12, raises an exception rather
        /// than falling back to January.
        /// </summary>
        private int getFiscalMonthStart()
        {
            Int32 start = 1;

            SVConfigurationContext cfgCtx = new SVConfigurationContext(finxContext, logger_factory);
            IConfiguration cfg = configurationFactoryDefaultImpl.GetConfiguration(cfgCtx);
            String startString = cfg.GetValue("FiscalYearStart", "01");

            if (null == startString || 0 == startString.Length)
            {
                startString = "01";
            }

            try
            {
                start = (Int32)Int32.Parse(startString);
            }
            catch (Exception e)
            {
                throw new Exception("Invalid FiscalYearStart:'" + startString + "'");
            }

            if (start < 1 || start > 12)
            {
                throw new Exception("Invalid FiscalYearStart:'" + startString + "'");
            }
            return start;
        }

        /// <summary>
        /// Loads the named template row and copies its template, last value, id and timestamp into
        /// the instance fields. The repository returns these four items positionally as strings, in
        /// that order. newName ignores the returned flag.
        /// </summary>
        private bool getNameTemplate(int TypeID)
        {
            String errorString = "";

            List<String> temp = new List<string>();

            // The timestamp arrives as a string, so its characters are turned back into bytes with
            // ASCII encoding before being stored as SqlBinary.
            ASCIIEncoding encoding = new System.Text.ASCIIEncoding();            
          
            // Type 3 lookups without a solution are scoped by tenant only; every other case also
            // passes the solution and the context's teamspace.
            if(!SolutionID.HasValue && TypeID == 3)
            {
                temp = nameTemplateRepo.GetNameTemplate(_templateName, null, null, finxContext.TenantId, TypeID);
                _template = temp[0];
                _lastValue = temp[1];
                _id = Convert.ToInt32(temp[2]);
                _typeid = TypeID;
                _timeStamp = (System.Data.SqlTypes.SqlBinary)encoding.GetBytes(temp[3]);
            }
            else
            {
                temp = nameTemplateRepo.GetNameTemplate(_templateName, SolutionID, finxContext.TeamspaceId, finxContext.TenantId, TypeID); 
                _template = temp[0];
                _lastValue = temp[1];
                _id = Convert.ToInt32(temp[2]);
                _typeid = TypeID;
                _timeStamp = (byte[])encoding.GetBytes(temp[3]);
            }

            bool _notFound=false;
            if (errorString != "") _notFound = true;
            return(_notFound);
        }

        /// <summary>
        /// Splits the template into segments and gives each one its slice of the last value,
        /// consuming the value left to right by segment width. Example: "[INV-][%99]" becomes
        /// "INV-]%99]" and splits into "INV-", "%99" and an empty piece. That yields a constant of
        /// width 4 and a numeric key of width 2, so last value "INV-07" gives "INV-" and "07". If
        /// the value is shorter than the summed widths, Substring throws.
        /// </summary>
        private void parseName(string template, string val)
        {
           // Make some logging pass
              Logger.LogDebug("Template: {0}", template);
            Logger.LogDebug("Value: {0}", val);

            // Assume that everything is valid      
            _template = template;
            _lastValue = val;

            char[] delims = { ']' };

            int index = 0;

            _descList.Clear();

            // Strip the '[' chars out
            String str = _template.Replace("[", "");

            // Because '[' is stripped and ']' splits, literal text inside a template cannot
            // contain either bracket.
            String[] nameDescs = str.Split(delims);

            foreach (String desc in nameDescs)
            {
                tDesc aDesc = new tDesc();

                // The empty piece after the final ']' (or between adjacent brackets) is skipped,
                // so it never consumes characters.
                if (null == desc || 0 == desc.Length)
                    continue;

                // See if it's a template key
                if (desc.Substring(0, 1) != "%")
                {
                    aDesc._type = tDescType.Constant;
                    aDesc._length = desc.Length;
                }
                else
                {
                    // Only the character after '%' selects the type; the remaining characters
                    // count only toward the width, and an unknown letter rejects the whole
                    // template.
                    if (desc.Substring(1, 1) == "A") aDesc._type = tDescType.Alpha;
                    else if (desc.Substring(1, 1) == "9") aDesc._type = tDescType.Numeric;
                    else if (desc.Substring(1, 1) == "Y") aDesc._type = tDescType.Year;
                    else if (desc.Substring(1, 1) == "M") aDesc._type = tDescType.Month;
                    else if (desc.Substring(1, 1) == "Q") aDesc._type = tDescType.Quarter;
                    else if (desc.Substring(1, 1) == "D") aDesc._type = tDescType.Day;
                    else throw new Exception("NameGeneration: '" + _template + "' Invalid name template");

                    aDesc._length = desc.Length - 1;
                }

                // Grab a little value
                aDesc._curValue = _lastValue.Substring(index, aDesc._length);

                // Running offset into the last value, so each segment's slice starts where the
                // previous one ended.
                index += aDesc._length;

                // Add it to the list of descs
                _descList.Add(aDesc);
            }

             for (int i = 0; i < _descList.Count; i++)
             {
                 Logger.LogDebug("Item " + i + ": value: " + ((tDesc)_descList[i])._curValue + ", length: " + ((tDesc)_descList[i])._length + ", type: " + ((tDesc)_descList[i])._type);
             }

        }

     
        /// <summary>
        /// Builds the next name from the parsed segments in two passes. First, counters are
        /// incremented right to left like an odometer, stopping once a segment absorbs the carry.
        /// Then a left-to-right pass overwrites the date segments with today's fiscal values and
        /// resets every counter to the right of the first date segment that changed. Constants are
        /// emitted as they were sliced from the last value.
        /// </summary>
        private string makeName()
        {
             
           Logger.LogDebug("Entering");

            int returnIndex = _descList.Count;

            DateTime now = _svDT.GetLocalizedTime(DateTime.UtcNow);
            int nowYear = now.Year;
            int nowMonth = now.Month;

            // Re-read on every call, so a configuration change affects the next generated name.
            _fiscalMonthStart = getFiscalMonthStart();

            // Converts the calendar month into a fiscal month. With a start of 4, June gives 6 - 4
            // + 1 = 3 and the year is unchanged.
            if (_fiscalMonthStart > 1)
            {
                if (nowMonth >= _fiscalMonthStart)
                {
                    nowMonth = nowMonth - _fiscalMonthStart + 1;
                }
                else
                {
                    // With a start of 4, February gives 2 + 12 - 4 + 1 = 11. The year moves back
                    // one, because that fiscal year began in the previous calendar year.
                    nowMonth = nowMonth + 12 - _fiscalMonthStart + 1;

                    // Fiscal year is year of start
                    nowYear = now.Year - 1;
                }
            }

             Logger.LogDebug("Number of desc: {0}", returnIndex);
             Logger.LogDebug("Date: {0}", now);
             Logger.LogDebug("Month: {0}", nowMonth);
             Logger.LogDebug("Year: {0}", nowYear);


            String myFormat = "{0:0000}";

            // Format the year
            String year = String.Format(myFormat, nowYear);

            myFormat = "{0:00}";


            // Format the month
            Int16 quarter = (Int16)(((nowMonth - 1) / 3) + 1);
            // The quarter computed above comes from the fiscal month, so fiscal month 11 gives (10
            // / 3) + 1 = 4. Month, quarter and day are always two digits regardless of the segment
            // width.
            String month = String.Format(myFormat, nowMonth);
            String qtr = String.Format(myFormat, quarter);


            // Format the day
            int day = now.Day;
            String pDay = String.Format(myFormat, day);

            // Starts true so the rightmost counter is always incremented; it becomes false once a
            // segment increments without wrapping.
            bool carryOver = true;
            String returnString = "";

            Logger.LogDebug("Formatted year: {0}", year);
            Logger.LogDebug("Formatted month: {0}", month);
            Logger.LogDebug("Formatted quarter: {0}", qtr);
            Logger.LogDebug("Formatted day: {0}", pDay);

            // Right-to-left pass. Constants and date segments are passed over, and a counter that
            // wraps leaves the carry set for the next counter to its left.
            for (int i = _descList.Count - 1; i >= 0; i--)
            {

                // If we've dealt with it, break
                if (carryOver == false)
                {
                    Logger.LogDebug("BRANCH: Carried over was true.");
                    break;
                }

                tDesc currDesc = (tDesc)_descList[i];

                Logger.LogDebug("About to process item {0} at index {1}.", currDesc, i);

                if (currDesc._type == tDescType.Constant)
                {
                    Logger.LogDebug("BRANCH: Constant, so continue.");
                    continue;
                }

                // Numeric
                if (currDesc._type == tDescType.Numeric)
                {
                    Logger.LogDebug("BRANCH: Numeric.");

                    // Largest value that fits the width, e.g. 999 for width 3. "999" plus one
                    // exceeds it, so the segment becomes "000" and the carry continues leftwards.
                    Int32 numMax = (Int32)(Math.Pow(10.000, currDesc._length) - 1);

                    Int32 nextVal = Int32.Parse(currDesc._curValue) + 1;

                    if (nextVal > numMax)
                        nextVal = 0;
                    else
                        carryOver = false;

                    // Builds a zero-padded format with one '0' per character of width, e.g.
                    // "{0:000}" for width 3.
                    String format = "{0:";

                    for (int j = 0; j < currDesc._length; j++)
                    {
                        format += "0";
                    }

                    format += "}";

                    currDesc._curValue = String.Format(format, nextVal);
                }

                // Alpha
                if (currDesc._type == tDescType.Alpha)
                {
                    Logger.LogDebug("BRANCH: Alpha.");

                    // Letters count like digits in base 26. "AZ" becomes "BA": Z wraps to A, and
                    // then A increments to B, which clears the carry. "ZZ" becomes "AA" with the
                    // carry still set.
                    char[] wordChars = currDesc._curValue.ToCharArray();

                    char endChar = 'Z';

                    // The case of the first character decides whether the whole segment wraps
                    // within upper-case or lower-case letters.
                    if (wordChars[0] >= 'a' && wordChars[0] <= 'z')
                        endChar = 'z';

                    for (int j = wordChars.Length - 1; j >= 0; j--)
                    {
                        wordChars[j] = ((char)(wordChars[j] + 1));

                        if (wordChars[j] > endChar)
                            wordChars[j] = endChar == 'z' ? 'a' : 'A';
                        else
                        {
                            currDesc._curValue = new string(wordChars);
                            carryOver = false;
                            break;
                        }
                    }

                    // Stores the wrapped characters in the case where every position overflowed
                    // and the loop ended without its break.
                    currDesc._curValue = new string(wordChars);

                }

                Logger.LogDebug("After processing value: {0}", currDesc);

            }

            // Check the date variant things
            bool changed = false;

            Logger.LogDebug("About to process other items.");

            // Left-to-right pass that also assembles the result. Once changed is set it stays set,
            // so only counters after the first date segment that differs from the last value are
            // reset. Counters before that segment keep their incremented values.
            for (int i = 0; i < _descList.Count; i++)
            {
                tDesc currDesc = (tDesc)_descList[i];

                Logger.LogDebug("About to process item {0} at index {1}.", currDesc, i);

                if (currDesc._type == tDescType.Year)
                {
                    Logger.LogDebug("BRANCH: Year.");

                    // A year segment narrower than four keeps the trailing digits, so a
                    // two-character segment takes the last two digits of the year.
                    String yearPart = year.Length > currDesc._length ? year.Substring(year.Length - currDesc._length) : year;

                    if (currDesc._curValue != yearPart)
                    {
                        Logger.LogDebug("BRANCH: Value != year.");

                        Logger.LogDebug("Year: {0}", year);
                        Logger.LogDebug("_curValue: {0}", currDesc._curValue);

                        changed = true;
                    }

                    currDesc._curValue = yearPart;
                }

                if (currDesc._type == tDescType.Month)
                {
                    Logger.LogDebug("BRANCH: Month.");

                    if (currDesc._curValue != month)
                    {
                        Logger.LogDebug("BRANCH: Value != month.");

                        Logger.LogDebug("Month: {0}", month);
                        Logger.LogDebug("_curValue: {0}", currDesc._curValue);

                        changed = true;
                    }

                    currDesc._curValue = month;
                }

                if (currDesc._type == tDescType.Quarter)
                {
                    Logger.LogDebug("BRANCH: Quarter.");

                    if (currDesc._curValue != qtr)
                    {
                        Logger.LogDebug("BRANCH: Value != quarter.");

                        Logger.LogDebug("Quarter: {0}", qtr);
                        Logger.LogDebug("_curValue: {0}", currDesc._curValue);

                        changed = true;
                    }

                    currDesc._curValue = qtr;
                }

                if (currDesc._type == tDescType.Day)
                {
                    Logger.LogDebug("BRANCH: Day.");

                    if (currDesc._curValue != pDay)
                    {
                        Logger.LogDebug("BRANCH: Value != day.");

                        Logger.LogDebug("Day: {0}", pDay);
                        Logger.LogDebug("_curValue: {0}", currDesc._curValue);

                        changed = true;
                    }

                    currDesc._curValue = pDay;
                }

                // A new period restarts counters at their lowest value, all zeros or all 'A'/'a'.
                // This discards the increment made in the first pass, so the first name of a
                // period ends in zeros rather than one.
                if (changed == true)
                {

                    if (currDesc._type == tDescType.Numeric)
                    {
                        Logger.LogDebug("BRANCH: Reset all and Numeric.");

                        int num = 0;

                        String format = "{0:";

                        for (int j = 0; j < currDesc._length; j++)
                        {
                            format += "0";
                        }

                        format += "}";

                        Logger.LogDebug("Formatter: {0}", format);

                        currDesc._curValue = String.Format(format, num);
                    }

                    if (currDesc._type == tDescType.Alpha)
                    {
                        Logger.LogDebug("BRANCH: Reset all and Alpha.");

                        char[] wordChars = currDesc._curValue.ToCharArray();

                        char startChar = 'A';

                        if (wordChars[0] >= 'a' && wordChars[0] <= 'z')
                            startChar = 'a';

                        for (int j = 0; j < wordChars.Length; j++)
                        {
                            wordChars[j] = startChar;
                        }
                        currDesc._curValue = new string(wordChars);
                    }

                }

                // Every segment, constants included, is appended in template order to build the
                // returned name.
                returnString += currDesc._curValue;

                Logger.LogDebug("Current desc: {0}", currDesc);
                Logger.LogDebug("Current return: {0}", returnString);
            }
            Logger.LogDebug("makeName return: {0}", returnString);
            Logger.LogDebug("Exiting");
            return returnString;
        }




        /// <summary>
        /// Writes the new last value back with the timestamp read earlier and returns how many rows
        /// the repository reports saved. It requires the context to carry a tenant id, since .Value
        /// on an empty Guid? throws.
        /// </summary>
        private int updateNameTemplate1()
        {
            Int32 savedRows = 0;
            savedRows =          
            nameTemplateRepo.updateNameTemplate(_templateName, _template, _lastValue, _timeStamp, _typeid,  new Guid?(finxContext.TenantId.Value), SolutionID, TeamSpaceID);
            return (savedRows);
        }


        // We're assuming that 'last' has been properly assigned
        internal String newName(String templateName, String curValue, int TypeID)
        {
            // For debugging
            Logger.LogDebug("Entering newName");
            Logger.LogDebug("Template Name: {0}", templateName);
            Logger.LogDebug("Current Value: {0}", curValue);

            // Generates one name, retrying when the save reports no rows. When curValue is
            // supplied it replaces the stored last value as the starting point and nothing is
            // persisted. When it is null the stored last value is used, and the new name is saved
            // as the next last value.
            String returnValue = "";

            // Need a new timestamp as a fetch
            _timeStamp = null;
            // Cleared so each attempt depends only on what getNameTemplate reads from the
            // repository.
            _lastValue = null;
            _template = null;
            _templateName = templateName;

            int savedRows = 0;

            try
            {
                int trys = 0;

                // Loop until there's a success
                while (0 == savedRows)
                {
                    // Get the name template
                    Logger.LogDebug("About to get the name template.");
                      // Each retry re-reads the template so the next attempt starts from the
                      // latest stored last value and timestamp.
                      getNameTemplate(TypeID);
                   
                    Logger.LogDebug("Got the name template.");

                    if (curValue != null)
                    {
                        Logger.LogDebug("BRANCH: About to set _lastValue to curValue.");
                        _lastValue = curValue;
                    }

                    // Tokenize the name
                    parseName(_template, _lastValue);

                    returnValue = (makeName());

                    // Only update the name template DB row if one wasn't supplied.
                    if (curValue == null)
                    {
                        // The generated name becomes the stored last value, so the next call
                        // continues from it.
                        _lastValue = returnValue;
                        savedRows = updateNameTemplate1();
                    }
                    else
                    {
                        // With a caller-supplied value there is nothing to save, so the loop ends
                        // after a single attempt.
                        savedRows = 1;
                    }

                    trys++;

                    // Waits 100 ms before re-reading after a save that affected no rows.
                    if (0 == savedRows)
                        System.Threading.Thread.Sleep(100);

                    // The attempt count is capped; once it passes ten, the method throws with the
                    // template name.
                    if (trys > 10)
                        throw new Exception("NameGeneration: Name generation from template '" + templateName + "' failed.");
                }

                Logger.LogDebug("newName return: {0}", returnValue);

                return returnValue;
            }
            catch (Exception e)
            {
                Logger.LogDebug("Exception thrown: {0}", e.ToString());
                throw e;
            }
        }

        /// <summary>
        /// Generates a name from a caller-supplied seed value without updating the stored last
        /// value. Types 1 and 2 take their teamspace from the context, which must then hold one.
        /// </summary>
        public string MakeNameFromTemplate(string templateName, string seedValue,Guid? SolutionID, int TypeID)
        {
            this.SolutionID = SolutionID.HasValue ? new Guid?(SolutionID.Value) : null;
            if (TypeID == 1 || TypeID == 2)
            {
                this.TeamSpaceID = new Guid?(finxContext.TeamspaceId.Value);
            }
          return newName(templateName, seedValue, TypeID);
        }

        /// <summary>
        /// Generates and persists the next name for the template. The teamspace comes from the
        /// context for types 1 and 2 and is null for any other type.
        /// </summary>
        public string MakeNameFromTemplate(string templateName, Guid? SolutionID, int TypeID)
        {
            this.SolutionID = SolutionID.HasValue ? new Guid?(SolutionID.Value) : null;
            if (TypeID == 1 || TypeID == 2)
                this.TeamSpaceID = new Guid?(finxContext.TeamspaceId.Value);
            else
            {
                this.TeamSpaceID = null;
            }
            return newName(templateName, null, TypeID);
        }

        /// <summary>
        /// Lists templates for type 2 within the context's teamspace and for type 3 without a
        /// teamspace filter. Any other type leaves Result unset but still reports Success.
        /// </summary>
        public ServiceResponse<List<SVNameGenModel>> GetNameTemplates(int typeid)
        {
            ServiceResponse<List<SVNameGenModel>> response = new ServiceResponse<List<SVNameGenModel>>();
            try
            {
                // Each row is mapped to the model, with the stored seed exposed as LastValue and
                // missing ids turned into empty strings.
                if (typeid == 2)
                {
                    response.Result = nameTemplateRepo.GetNameTemplates(null, finxContext.TeamspaceId, typeid)
                    .Select(x =>
                    new SVNameGenModel
                    {
                        ID = x.ID,
                        Name = x.Name,
                        LastValue = x.SeedValue,
                        Template = x.Template,
                        SolutionId = x.SolutionId != null ? x.SolutionId.ToString() : "",
                        TenantID = x.TenantID != null ? x.TenantID.ToString() : "",
                        TeamSpaceId = x.TeamSpaceId != null ? x.TeamSpaceId.ToString() : "",
                        Type = x.Type

                    }).ToList();
                }
                else if (typeid == 3)
                {
                    response.Result = nameTemplateRepo.GetNameTemplates(null, null, typeid)
                   .Select(x =>
                   new SVNameGenModel
                   {
                       ID = x.ID,
                       Name = x.Name,
                       LastValue = x.SeedValue,
                       Template = x.Template,
                       SolutionId = x.SolutionId != null ? x.SolutionId.ToString() : "",
                       TenantID = x.TenantID != null ? x.TenantID.ToString() : "",
                       TeamSpaceId = x.TeamSpaceId != null ? x.TeamSpaceId.ToString() : "",
                       Type = x.Type

                   }).ToList();
                }
                response.ResponseStatus = ResponseStatus.Success;
            }

            catch (Exception ex)
            {
                throw ex;
            }
            return response;
        }

        /// <summary>
        /// Creates a template for the context's tenant. Repository failures are reported as the
        /// exception message in Result instead of being thrown.
        /// </summary>
        public ServiceResponse<string> saveNameTemplate(SVNameGenModel model)
        {
            // A non-null solution id must parse as a Guid; a malformed one throws here, outside
            // the try block.
            Guid? id = model.SolutionId != null ? Guid.Parse(model.SolutionId.ToString()) : new Guid?(); 
            // Type 3 templates are saved without a teamspace; all other types take the context's
            // teamspace.
            Guid? teamspaceId = model.Type == 3 ? new Guid?() : (Guid?)finxContext.TeamspaceId;
         
            ServiceResponse<string> response = new ServiceResponse<string>();
          

            try
            {

                response.Result = nameTemplateRepo.saveNameTemplate(new SVNameGen
                {
                    Name = model.Name,
                    SeedValue = model.LastValue,
                    Template = model.Template,
                    SolutionId = id,
                    TeamSpaceId = teamspaceId,
                    TenantID = finxContext.TenantId,
                    Type = model.Type
                }
                );
            }
            catch (Exception ex)
            {
                response.Result = ex.Message.ToString();
            }

            return response;
        }

        /// <summary>
        /// Updates the template with the given id. Unlike saveNameTemplate, the teamspace comes
        /// from the model rather than the context, and failures come back as the message in Result.
        /// </summary>
        public ServiceResponse<string> updateTemplateObject(int id, SVNameGenModel model)
        {
            Guid? solutionId = model.SolutionId != null ? Guid.Parse(model.SolutionId.ToString()) : new Guid?(); ;
               Guid? teamspaceId = model.TeamSpaceId != null ? Guid.Parse(model.TeamSpaceId.ToString()) : new Guid?(); ;
            ServiceResponse<string> response = new ServiceResponse<string>();
            try
            {

                response.Result = nameTemplateRepo.updateTemplateObject(id, new SVNameGen
                {
                    Name = model.Name,
                    SeedValue = model.LastValue,
                    Template = model.Template,
                    SolutionId = solutionId,
                    TeamSpaceId = teamspaceId,
                    TenantID = finxContext.TenantId,
                    Type = model.Type
                });
            }
            catch (Exception ex)
            {
                response.Result = ex.Message.ToString();
            }

            return response;
        }

        /// <summary>
        /// Passes a direct last-value update with a caller-supplied timestamp to the repository for
        /// the context's tenant, returning the repository's result and rethrowing its exceptions.
        /// </summary>
        public ServiceResponse<int> updateNameTemplate(string name, string template, string SeedValue, SqlBinary TStamp, int typeid, Guid? SolutionId, Guid? TeamSpaceId)
        {
            ServiceResponse<int> response = new ServiceResponse<int>();

            try
            {
                response.Result = nameTemplateRepo.updateNameTemplate(name, template, SeedValue, TStamp, typeid, new Guid?(finxContext.TenantId.Value), SolutionId, TeamSpaceId);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return response;

        }

        /// <summary>
        /// Deletes by id, returning the repository's result, or the exception message if it fails.
        /// </summary>
        public ServiceResponse<string> DeleteNameTemplate(int id)
        {
            ServiceResponse<String> response = new ServiceResponse<String>();
            try
            {
                response.Result = nameTemplateRepo.DeleteNameTemplate(id);
            }
            catch (Exception ex)
            {
                response.Result = ex.Message.ToString();
            }
            return response;
        }


    }
}

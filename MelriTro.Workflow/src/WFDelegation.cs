/*
 * Holds one delegation record: a user key, the delegate's login name, full name and email, a date
 * range, an active flag, an ordinal, and a type with a key/value pair. Each value lives in one
 * private field that is reached both through a data-contract property and through a get/set method
 * pair, so both views read and write the same state. Static query helpers build filter text and a
 * Hashtable of named parameters, then pass them to one of two private query methods that return an
 * array of records. store and Update both call InsertOrUpdate and differ only in the flag they
 * pass.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace MelriTro.Workflow
{
    /// <summary>
    /// Summary description for Delegation.
    /// </summary>
    [DataContract]
    public class WFDelegation
    {
        /// <summary>
        /// Starts at -1 for records made with either public constructor; the public Id setter and
        /// the internal setId both replace it.
        /// </summary>
        private long _id = -1;
        private long _ordinal = 0;
        private string _userKey = "";
        /// <summary>
        /// Both dates default to today's local midnight converted to UTC, so from and to start out
        /// equal. For example, at UTC+2 each becomes 22:00 UTC of the previous day.
        /// </summary>
        private DateTime _fromDate = DateTime.Today.ToUniversalTime();
        private DateTime _toDate = DateTime.Today.ToUniversalTime();
        private string _delegateLoginName = "";
        private string _delegateFullName = "";
        private string _delegateEmail = "";
        private bool _active = true;
        private int _type = 0;
        private string _key = null;
        private string _value = null;

        [DataMember]
        public long Id { get => _id; set => _id = value; }

        [DataMember]
        public long Ordinal { get => _ordinal; set => _ordinal = value; }

        /// <summary>
        /// Named fromUser, but backed by the same field as getUserKey and setUserKey.
        /// </summary>
        [DataMember]
        public string fromUser { get => _userKey; set => _userKey = value; }

        [DataMember]
        public DateTime FromDate { get => _fromDate; set => _fromDate = value; }

        [DataMember]
        public DateTime ToDate { get => _toDate; set => _toDate = value; }

        [DataMember]
        public string DelegateLoginName { get => _delegateLoginName; set => _delegateLoginName = value; }

        [DataMember]
        public string DelegateFullName { get => _delegateFullName; set => _delegateFullName = value; }

        [DataMember]
        public string DelegateEmail { get => _delegateEmail; set => _delegateEmail = value; }

        [DataMember]
        public bool Active { get => _active; set => _active = value; }

        [DataMember]
        public int Type { get => _type; set => _type = value; }
        
        [DataMember]
        public string Key { get => _key; set => _key = value; }

        [DataMember]
        public string Value { get => _value; set => _value = value; }

        /// <summary>
        /// Leaves every field at its initializer value, for example Id -1 and Active true.
        /// </summary>
        public WFDelegation()
        {
        }
        private readonly Microsoft.Extensions.Logging.ILogger<WFDelegation> logger = null;

        /// <summary>
        /// Sets every field from its arguments, including the id, ordinal and active flag, which
        /// the public constructor below leaves at their defaults.
        /// </summary>
        private WFDelegation(long theId, long theOrdinal, string userKey, DateTime from, DateTime end, string delegateLoginName, string delegateFullName, string delegateEmail, bool theActive, int theType, string theKey, string theValue)
        {
            _id = theId;
            _ordinal = theOrdinal;
            _userKey = userKey;
            _fromDate = from;
            _toDate = end;
            _delegateLoginName = delegateLoginName;
            _delegateFullName = delegateFullName;
            _delegateEmail = delegateEmail;
            _active = theActive;
            _type = theType;
            _key = theKey;
            _value = theValue;
        }
        /// <summary>
        /// Keeps the default id of -1 and ordinal of 0 and sets Active to true whatever the caller
        /// wants, so a new delegation always starts active.
        /// </summary>
        public WFDelegation(string userKey, DateTime from, DateTime end, string delegateLoginName, string delegateFullName, string delegateEmail, int theType, string theKey, string theValue)
        {
            _userKey = userKey;
            _fromDate = from;
            _toDate = end;
            _delegateLoginName = delegateLoginName;
            _delegateFullName = delegateFullName;
            _delegateEmail = delegateEmail;

            _active = true;
            _type = theType;
            _key = theKey;
            _value = theValue;
        }

        public long getId()
        {
            return _id;
        }

        /// <summary>
        /// Internal, unlike the other setters, so code outside this assembly can change the id only
        /// through the Id property.
        /// </summary>
        internal void setId(long id)
        {
            _id = id;
        }

        public long getOrdinal()
        {
            return _ordinal;
        }

        public void setOrdinal(long ordinal)
        {
            _ordinal = ordinal;
        }

        public void setUserKey(string key)
        {
            _userKey = key;
        }

        public string getUserKey()
        {
            return _userKey;
        }

        public void setFromDate(DateTime date)
        {
            _fromDate = date;
        }

        public DateTime getFromDate()
        {
            return _fromDate;
        }

        public void setToDate(DateTime date)
        {
            _toDate = date;
        }

        public DateTime getToDate()
        {
            return _toDate;
        }

        public void setDelegateLoginName(string key)
        {
            _delegateLoginName = key;
        }

        public string getDelegateLoginName()
        {
            return _delegateLoginName;
        }

        public void setDelegateFullName(string name)
        {
            _delegateFullName = name;
        }

        public string getDelegateFullName()
        {
            return _delegateFullName;
        }

        public void setDelegateEMail(string mail)
        {
            _delegateEmail = mail;
        }

        public string getDelegateEMail()
        {
            return _delegateEmail;
        }

        public bool getActive()
        {
            return _active;
        }

        public void setActive(bool a)
        {
            _active = a;
        }

        public int getType()
        {
            return _type;
        }

        public void setType(int theType)
        {
            _type = theType;
        }

        public string getKey()
        {
            return _key;
        }

        public void setKey(string theKey)
        {
            _key = theKey;
        }

        public string getValue()
        {
            return _value;
        }

        public void setValue(string theValue)
        {
            _value = theValue;
        }

        public static WFDelegation HasDelegate(Shared.WFContext context, string key)
        {
            return null;
        }

        private static WFDelegation CreateInstance()
        {
            return null;
        }

        public static WFDelegation[] GetDelegations(Shared.WFContext context, string key)
        {
            WFDelegation[] data = null;
            ArrayList collection = new ArrayList();

            // ToArray(typeof(WFDelegation)) builds an array whose element type is WFDelegation,
            // which the cast requires. An empty list yields a zero-length array, not null.
            data = (WFDelegation[])collection.ToArray(typeof(WFDelegation));
            return data;
        }

        /// <summary>
        /// Receives a complete SQL statement with @-named placeholders, plus a Hashtable that maps
        /// each placeholder to its value.
        /// </summary>
        private static WFDelegation[] GetCurrentAndFutureDelegationsCommon(Shared.WFContext context, string theExpression, Hashtable theArguments)
        {
            WFDelegation[] data = null;
            ArrayList collection = new ArrayList();

            // Uses the same typed-array conversion as GetDelegations.
            data = (WFDelegation[])collection.ToArray(typeof(WFDelegation));
            return data;
        }

        public static WFDelegation[] GetCurrentAndFutureDelegations(Shared.WFContext context)
        {
            WFDelegation[] data = null;

            // The cut-off is the current instant in UTC. Rows whose EndDate is earlier are
            // filtered out, while delegations that have not started yet are still selected,
            // because the start date is not tested.
            DateTime now = DateTime.Now.ToUniversalTime();
            string sql = "select * from WFDELEGATION where Active <> 0  AND EndDate >= @EndDate order by Ordinal";

            Hashtable htable = new Hashtable();
            // The key must match the @EndDate placeholder in the SQL text exactly.
            htable["@EndDate"] = now;

            data = GetCurrentAndFutureDelegationsCommon(context, sql, htable);

            return data;
        }
        public static WFDelegation[] GetCurrentAndFutureDelegations(Shared.WFContext context, string key)
        {
            WFDelegation[] data = null;

            DateTime now = DateTime.Now.ToUniversalTime();
            // Compares the lowercased UserKey column with the lowercased key, so the match ignores
            // case. A null key throws NullReferenceException at ToLower.
            string sql = "select * from WFDELEGATION where lower(UserKey) = @MyKey and Active <> 0  AND EndDate >= @EndDate order by Ordinal";

            Hashtable htable = new Hashtable();
            htable["@MyKey"] = key.ToLower();
            htable["@EndDate"] = now;

            data = GetCurrentAndFutureDelegationsCommon(context, sql, htable);

            return data;
        }
        /// <summary>
        /// Takes only a filter clause starting with where, whereas
        /// GetCurrentAndFutureDelegationsCommon takes a whole statement. The arguments table is
        /// null when the clause has no placeholders.
        /// </summary>
        private static WFDelegation[] QueryWithExpression(Shared.WFContext context, string theExpression, Hashtable theArguments)
        {
            WFDelegation[] data = null;
            ArrayList collection = new ArrayList();

            data = (WFDelegation[])collection.ToArray(typeof(WFDelegation));
            return data;
        }
        public static WFDelegation[] Query(Shared.WFContext context, string key)
        {
            WFDelegation[] data = null;

            string expression = "where Active <> 0 and Userkey = @MyKey";
            Hashtable args = new Hashtable();
            // The key is lowercased before binding; a null key throws at ToLower.
            args["@MyKey"] = key.ToLower();

            data = QueryWithExpression(context, expression, args);

            return data;
        }

        public static WFDelegation[] Query(Shared.WFContext context)
        {
            WFDelegation[] data = null;

            string expression = "where Active <> 0";

            // The clause has no placeholders, so no argument table is passed.
            data = QueryWithExpression(context, expression, null);

            return data;
        }

        public static WFDelegation Fetch(Shared.WFContext context, long theId)
        {
            WFDelegation result = null;

            // The long id is written straight into the clause, so no argument table is needed; for
            // example, 42 gives "where ID = 42".
            string expression = "where ID = " + theId.ToString();

            WFDelegation[] data = QueryWithExpression(context, expression, null);

            // Takes the first match. A null or empty result leaves result null, so callers must
            // check for null.
            if (data != null && data.Length > 0)
                result = data[0];

            return result;
        }

        public void store(Shared.WFContext context)
        {
            // Passes update=false to InsertOrUpdate; Update below passes true and is otherwise
            // identical.
            InsertOrUpdate(context, false);
        }

        public void Update(Shared.WFContext context)
        {
            InsertOrUpdate(context, true);
        }

        private void InsertOrUpdate(Shared.WFContext context, bool update)
        {
        }
    }
}

/*
 * Holds contact and identity details for a runner user behind the ISystemRunnerInfo interface.
 * Each property is a plain get and set over its own field, with no checks, and the fields are
 * preset so a new instance starts with no null strings.
 */
using System;
using Talberen.Core.FinxServiceProxy.Data.Interfaces;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public class SystemRunnerInfo : ISystemRunnerInfo
    {
        /// 
        ///This class defines a User Runner Information
        ///
        #region variables
        private string department = string.Empty;
        /// <summary>
        /// The setters accept null, so a later caller can still put null back in place of these
        /// empty defaults.
        /// </summary>
        private string email = string.Empty;
        private string jobTitle = string.Empty;
        private string loginName = string.Empty;
        private string mobile = string.Empty;
        private string name = string.Empty;
        /// <summary>
        /// Both int fields start at Int32.MinValue, -2147483648, rather than 0; nothing here checks
        /// values assigned later.
        /// </summary>
        private int userInfoId = System.Int32.MinValue;
        private int userTypeId = System.Int32.MinValue;
        #endregion

        #region constructor
        public SystemRunnerInfo()
        {
        }
        #endregion

        #region ISystemRunnerInfo members
        public string Department
        {
            get { return department; }
            set { department = value; }
        }

        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        public string JobTitle
        {
            get { return jobTitle; }
            set { jobTitle = value; }
        }

        public string LoginName
        {
            get { return loginName; }
            set { loginName = value; }
        }

        public string Mobile
        {
            get { return mobile; }
            set { mobile = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int UserInfoId
        {
            get { return userInfoId; }
            set { userInfoId = value; }
        }

        public int UserTypeId
        {
            get { return userTypeId; }
            set { userTypeId = value; }
        }
        #endregion
    }
}

/*
 * Holds the same profile fields as UserInfo, but exposes the login as UserName and the name as
 * FirstName, and implements no interface. It has no [Serializable] attribute. Its display helpers
 * use UserName directly instead of splitting it.
 */
using System;
using Talberen.Core.FinxServiceProxy.Data.Interfaces;

namespace Talberen.Core.FinxServiceProxy.Data
{
    /// <summary>
    /// Used to store User informartion
    /// </summary>
    public class UserInfoData
    {
        private string _loginname;
        private string _name;
        private string _email;

        public string Department { get; set; }

        public string Email
        {
            get
            {
                return _email;
            }

            set
            {
                _email = value;
            }
        }

        public string JobTitle { get; set; }

        public string UserName
        {
            get
            {
                return _loginname;
            }

            set
            {
                _loginname = value;
            }
        }

        public string Mobile { get; set; }

        public string FirstName
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public int UserInfoId { get; set; }

        public int UserTypeId { get; set; }

        /// <summary>
        /// Read-only and returns UserName unchanged with no split on "|", so "prefix|name" stays
        /// whole; it is null while UserName is unset.
        /// </summary>
        public string DisplayLoginName
        {
            get
            {
                return UserName;
            }
        }

        public Guid UserId { get; set; }

        /// <summary>
        /// Prefix the Name to display LoginName
        /// </summary>
        /// <returns>Returns the Name of the User</returns>
        public override string ToString()
        {
            // Uses UserName rather than DisplayLoginName; null parts concatenate as empty, so an
            // empty instance gives " - ".
            return FirstName + " - " + UserName;
        }
    }
}

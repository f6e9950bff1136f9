/*
 * Holds a user's profile fields and implements ICentralUserInfo; [Serializable] allows runtime
 * serialization of its fields. Email, LoginName and Name sit over private fields, and the rest are
 * auto-properties. DisplayLoginName and ToString derive display text from LoginName and Name.
 */
using System;
using Talberen.Core.FinxServiceProxy.Data.Interfaces;

namespace Talberen.Core.FinxServiceProxy.Data
{
    /// <summary>
    /// Used to store User informartion
    /// </summary>
    [Serializable]
    public class UserInfo : ICentralUserInfo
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

        public string LoginName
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

        public string Name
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

        public string DisplayLoginName
        {
            get
            {
                // A login such as "prefix|name" yields "name". With more separators only the
                // second segment is returned, so "a|b|c" gives "b". A login without "|" comes back
                // unchanged, and a null LoginName throws here.
                if (LoginName.Contains("|"))
                {
                    return LoginName.Split('|')[1];
                }
                else
                    return LoginName;
            }

            // Assigned values are discarded; reads always derive from LoginName.
            set
            {
                // Do nothing
            }
        }

        public Guid UserId { get; set; }

        /// <summary>
        /// Prefix the Name to display LoginName
        /// </summary>
        /// <returns>Returns the Name of the User</returns>
        public override string ToString()
        {
            // A null Name concatenates as empty text, giving " - name".
            return Name + " - " + DisplayLoginName;
        }
    }
}

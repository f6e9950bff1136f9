/*
 * Holds one actor's type, id, login name, display name, email and a selection flag, with
 * constructors that fill different subsets of them. Equals and GetHashCode both key on the login
 * name alone, lower-cased. Two actors with different ids or emails but the same login therefore
 * compare equal and share a hash code. Type and the selection flag are plain mutable values with
 * no checks.
 */
using System;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models.WF;

namespace MelriTro.Workflow.Shared.Models
{
    /// <summary>
    /// Class to store user/swimlane information
    /// </summary>
	public class ActorInfo
	{
		#region Members
        private int type = 0;
        private String userId = null;
		private String userLoginName = null;
        private String userName = null;
        private String userEmail = null;
        private bool selected = false;
		#endregion

		#region ctor

        public ActorInfo()
        {
        }

        /// <summary>
        /// Copy constructor of ActorInfo
        /// </summary>
        /// <param name="theCopy"></param>
		public ActorInfo(ActorInfo theCopy)
		{
            // Every field is copied except selected, so a copy always starts unselected whatever
            // the source's flag was.
            type = theCopy.type;
            userId = theCopy.userId;
            userLoginName = theCopy.userLoginName;
            userName = theCopy.userName;
            userEmail = theCopy.userEmail;
		}

        public ActorInfo(string theUserLoginName, string theUserName, string theUserEmail)
        {
            // Unlike the parameterless constructor, which leaves the id null, this one sets it to
            // an empty string and the type to 0.
            type = 0;
            userId = "";
            userLoginName = theUserLoginName;
            userName = theUserName;
            userEmail = theUserEmail;
        }

        public ActorInfo(int theType, string theUserId, string theUserLoginName, string theUserName, string theUserEmail)
        {
            type = theType;
            userId = theUserId;
            userLoginName = theUserLoginName;
            userName = theUserName;
            userEmail = theUserEmail;
        }

        public ActorInfo(int theType, string theUserId, string theUserLoginName, string theUserName, string theUserEmail, bool theSelected)
        {
            type = theType;
            userId = theUserId;
            userLoginName = theUserLoginName;
            userName = theUserName;
            userEmail = theUserEmail;
            selected = theSelected;
        }

		#endregion	//ctor

		#region Methods
		public override String ToString()
		{
            // Null fields concatenate as empty text, so an unset email shows as "User Email = ,"
            // rather than failing.
            return "ActorInfo: Type = " + this.type.ToString() + ", User ID = " + this.userId + ", User Login Name = " + this.userLoginName + ", User Name = " + this.userName + ", User Email = " + this.userEmail + ", Selected = " + this.selected.ToString();
        }

		/// <summary>
		/// ActorInfo is equal if the login names are equal (case-insensitive)
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			// Starts false and stays false unless both login names are non-null. An actor with a
			// null login is therefore not equal even to itself. For example, "Admin" and "admin"
			// both lower to "admin", so they are equal.
			bool result = false;
			if (obj != null && obj is ActorInfo)
			{
				ActorInfo theActor = (ActorInfo)obj;
				if (this.UserLoginName != null && theActor.UserLoginName != null)
				{
					result = this.UserLoginName.ToLower().Equals(theActor.UserLoginName.ToLower());
				}
			}

			return result;
		}

		public override int GetHashCode()
		{
			// Only the login name is hashed, in lower case, to match Equals.
			int result = 0;
			if (this.UserLoginName != null)
            {
				// Equal actors always have the same lower-cased login, so they get the same hash
				// code. A null login hashes to 0.
				result = this.UserLoginName.ToLower().GetHashCode();
            }

			return result;
		}

		#endregion	//Methods

		#region Properties
		/// <summary>
		/// Selected takes no part in equality or hashing.
		/// </summary>
		public bool Selected
		{
			get
			{
				return selected;
			}
			set
			{
				selected = value;
			}
		}

        public int Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        public string UserId
        {
            get
            {
                return this.userId;
            }
            set
            {
                this.userId = value;
            }
        }

        public string UserLoginName
        {
            get
            {
                return this.userLoginName;
            }
            // Changing the login changes equality and the hash code. An instance already stored in
            // a hash set or dictionary stays filed under its old hash.
            set
            {
                this.userLoginName = value;
            }
        }

        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }

        public string UserEmail
        {
            get
            {
                return this.userEmail;
            }
            set
            {
                this.userEmail = value;
            }
        }
		#endregion	//Properties
	}
}

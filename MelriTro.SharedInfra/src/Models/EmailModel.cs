/*
 * Carries an outgoing email with its recipients and attachments. PermissionModel and Groups
 * describe a role's permission mode and the groups it lists. A MailAttachment can hold content
 * bytes as well as store, file and library identifiers, and nothing here decides which of them a
 * sender fills.
 */
using System;
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    public class EmailModel
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Recipient arrays are null unless set, and no address format is checked here.
        /// </summary>
        public string[] ToAddresses { get; set; }
        public string[] BCCAddresses { get; set; }
        public string[] CCAddresses { get; set; }
        public MailAttachment[] Attachments { get; set; }
        public EmailType EmailType { get; set; }
        public string FromAddress { get; set; }
    }
    public class MailAttachment
    {
        public string FileName { get; set; }
        public Guid StoreId { get; set; }
        public byte[] AttachmentContent { get; set; }
        public Guid FileId { get; set; }
        public Constant.LibraryType LibraryType { get; set; }
    }

    public class PermissionModel
    {
        public string PermissionMode { get; set; }
        public bool DefaultPermisson { get; set; }
        public string RoleCodeName { get; set; }
        public System.Collections.Generic.List<Groups> Group { get; set; }
    }
    public class Groups
    {

        public string Name { get; set; }


        public string GroupId { get; set; }
    }
}

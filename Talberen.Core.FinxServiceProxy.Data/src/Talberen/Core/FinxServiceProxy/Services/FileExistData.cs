/*
 * Holds a file's id, version, status and creator id, where CreatedBy may be null.
 */
using System;
namespace Talberen.Core.FinxServiceProxy.Services
{
    public class FileExistData
    {
        public Guid FileId { get; set; }
        public short Version { get; set; }
        public Guid? CreatedBy { get; set; }
        public string Status { get; set; }
    }
}

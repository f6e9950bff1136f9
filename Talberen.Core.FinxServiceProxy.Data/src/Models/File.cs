/*
 * Three transfer shapes: FileModel pairs a file name with raw bytes, FileContents pairs a file id
 * with raw bytes, and DataFileDetails groups a DataFile list with a FileContents list.
 */
using System.Collections.Generic;
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public class FileModel
    {
        public string FileName { get; set; }
        public byte[] FileStream { get; set; }
    }
    public class FileContents
    {
        public string FileId { get; set; }
        public byte[] FileBlob { get; set; }
    }
    public class DataFileDetails
    {
        public List<DataFile> DataFile { get; set; }
        public List<FileContents> FileContents { get; set; }
    }
}

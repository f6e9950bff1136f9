/*
 * Summary row for a data store schema, with scope and type held as plain text beside a
 * last-modified time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
 {
     public class DataStoreSchema
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Scope { get; set; }
        public string Type { get; set; }
        public DateTime ModifiedDate { get; set; }        
    }
}

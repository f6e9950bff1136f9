/*
 * Declares two plain data holders: User pairs a name with a string id, and Teamspace pairs a name
 * with a Guid value.
 */
using System;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.IS;

namespace MelriTro.Workflow.Shared {
    public class User {
        public String name { get; set; }
        public String id { get; set; }
    }

    public class Teamspace {
        public String name { get; set; }
        public Guid value { get; set; }
    }
}

/*
 * Pairs a group's name with the Guid that identifies it.
 */
using System;

namespace MelriTro.DAL.Entities
{
    public class AllowedGroup
    {
        public string Name { get; set; }
        public Guid GroupId { get; set; }
    }
}

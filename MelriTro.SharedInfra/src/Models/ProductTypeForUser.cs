/*
 * One product id and name pair.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class ProductTypeForUser
    {
        public Guid ProductId { get; set; }
        public string ProductName { get; set; }
    }
}

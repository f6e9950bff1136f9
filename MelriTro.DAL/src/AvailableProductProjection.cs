/*
 * Result shape pairing a product's display name with its Guid.
 */
using System;

namespace MelriTro.DAL
{
    public class AvailableProductProjection
    {
        public string Name { get; set; }
        public Guid ProductId { get; set; }
    }
}

/*
 * Single-value result shape holding only a user's Guid, for queries needing nothing else.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace MelriTro.DAL
{
    public class UserProjection
    {
        #region Public Properties

        public Guid UserId { get; set; }

        #endregion
    }

}

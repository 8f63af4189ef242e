/*
 * Records one refresh token for a user with expiry, revocation and replacement details; IsActive
 * is true only when Revoked is unset and the current UTC time is before Expires.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PoweredBy.DataAccess.Models
{
    public class RefreshToken
    {
        [Key]
        public int Id { get; set; }

        [ForeignKey(nameof(UserId))]
        public Guid UserId { get; set; }
        public UserEntry User { get; set; } = new UserEntry();

        public string Token { get; set; } = string.Empty;
        public DateTime Expires { get; set; }

        /// <summary>
        /// Compares against UtcNow, so Expires must hold a UTC time; the token counts as expired
        /// from exactly Expires onward.
        /// </summary>
        public bool IsExpired => DateTime.UtcNow >= Expires;

        public DateTime Created { get; set; }

        public DateTime? Revoked { get; set; }

        public bool IsRevoked => Revoked != null;

        public bool IsActive => !IsRevoked && !IsExpired;

        public string ReplacedByToken { get; set; } = string.Empty;

        public Guid SessionId { get; set; }

        public string ReasonRevoked { get; set; } = string.Empty;
    }
}

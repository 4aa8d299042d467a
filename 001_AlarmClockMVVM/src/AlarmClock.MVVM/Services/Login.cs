/*
 * SQLite row describing a signed-in user: identity, roles, lock-out and authentication flags,
 * password-change and creation dates, an auth cookie and a UserId. The auto-incremented Id is
 * separate from UserId.
 */
using System;

namespace AlarmClock.MVVM.Services
{
    public class Login
    {
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Nickname { get; set; }
        public string Email { get; set; }
        public int? Age { get; set; }
        public string Roles { get; set; }
        public bool IsAuhenticated { get; set; }
        public bool IsLockedOut { get; set; }
        public string AuthenticationType { get; set; }
        public DateTime? LastPasswordChanged { get; set; }
        public DateTime CreatedOn { get; set; }
        public string AuthCookie { get; set; }
        public int UserId { get; set; }
        public string UserRoleType { get; set; }
    }
}

/*
 * Plain data holders for login, remote content and user status results, plus one messenger message
 * type; none of these classes holds any logic, so each value is whatever the code filling it
 * assigns.
 */
using MvvmCross.Plugins.Messenger;
using System;
using System.Collections.Generic;

namespace AlarmClock.MVVM
{
    public class LoginResult
    {
        public string Reason { get; set; }

        public string UserName { get; set; }

        public string Nickname { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Nullable, so an age that was never set stays null rather than reading as zero.
        /// </summary>
        public int? Age { get; set; }

        /// <summary>
        /// Not initialized here, so it is null until something assigns a list.
        /// </summary>
        public List<string> Roles { get; set; }

        public bool IsLoggedIn { get; set; }

        public bool IsAuhenticated { get; set; }

        public bool IsLockedOut { get; set; }

        public string AuthenticationType { get; set; }

        /// <summary>
        /// Nullable, unlike CreatedOn, which reads as DateTime.MinValue when unset.
        /// </summary>
        public DateTime? LastPasswordChanged { get; set; }

        public DateTime CreatedOn { get; set; }

        public int UserId { get; set; }

        public string UserRoleType { get; set; }
    }

    public class RemoteContentResult
    {
        public int Id { get; set; }

        public string MobileContentUrl { get; set; }
    
        public string ThumbnailImageUrl { get; set; }

        public string LowVideoUrl { get; set; }

        public string Title { get; set; }

        public int MediaTypeId { get; set; }

        public bool IsRRated { get; set; }

        public bool IsAudio { get; set; }

        public string Category { get; set; }

        public string UserTypeName { get; set; }

        public string ActualVideoUrl { get; set; }
    }

    public class UserStatusResult
    {
        public string UserStatus { get; set; }
    }

    /// <summary>
    /// Carries only its sender, so messenger subscribers learn what happened from the message type
    /// alone.
    /// </summary>
    public class UserLoggedOutMessage : MvxMessage
    {
        public UserLoggedOutMessage(object sender) : base(sender)
        {
        }
    }
}

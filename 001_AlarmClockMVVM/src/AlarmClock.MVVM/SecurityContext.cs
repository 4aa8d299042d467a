/*
 * Keeps the signed-in user's profile and auth cookie as static state shared by the whole process,
 * with no locking. Clear returns every property to its default (null, false, zero). LogoutIfNeeded
 * asks the web API to end the session with the stored cookie but leaves the properties set, so a
 * full sign-out needs both calls.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MvvmCross.Platform;

namespace AlarmClock.MVVM
{
    public static class SecurityContext
    {
        public static Cookie AuthCookie { get; set; }

        public static string AuthenticationType { get; set; }

        public static DateTime CreatedOn { get; set; }

        public static bool IsAuhenticated { get; set; }

        public static bool IsLockedOut { get; set; }

        public static DateTime? LastPasswordChanged { get; set; }

        public static List<string> Roles { get; set; }

        public static string UserName { get; set; }

        public static string Nickname { get; set; }

        public static string Email { get; set; }

        public static int? Age { get; set; }

        public static int UserId { get; set; }

        public static string UserRoleType { get; set; }

        public static void Clear()
        {
            AuthCookie = null;
            AuthenticationType = null;
            CreatedOn = default(DateTime);
            IsAuhenticated = false;
            IsLockedOut = false;
            LastPasswordChanged = null;
            Roles = null;
            UserName = null;
            Nickname = null;
            Email = null;
            Age = null;
            UserId = 0;
            UserRoleType = null;
        }

        public static void LogoutIfNeeded()
        {
            // Both the flag and a cookie are required; if either is missing, no request is sent.
            if (!IsAuhenticated || AuthCookie == null)
            {
                return;
            }

            try
            {
                using (var servicesClient = new ServicesClient(AuthCookie))
                {
                    // Wait blocks until the POST completes; a failure arrives as an
                    // AggregateException and is only logged, never rethrown to the caller.
                    servicesClient.Client.PostAsync("api/account/logout", null).Wait();
                }
            }
            catch (Exception exc)
            {
                Mvx.Error(exc.ToString());
            }
        }
    }
}

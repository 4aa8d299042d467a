/*
 * Declares Login storage; LoginsMatching takes an optional username that defaults to null, and
 * Delete works by object or by username.
 */
using System.Collections.Generic;

namespace AlarmClock.MVVM.Services
{
    public interface ILoginDataService
    {
        int Count { get; }

        List<Login> LoginsMatching(string username = null);

        void Insert(Login login);

        void Update(Login login);

        void Delete(Login login);

        void Delete(string username);
    }
}

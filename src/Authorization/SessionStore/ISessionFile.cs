/*
 * File abstraction for session storage: name, full name, existence and last update time in UTC.
 */
using System;

namespace Hmi.Web.Authorization.SessionStore
{
    public interface ISessionFile
    {
        string Name { get; }

        string FullName { get; }

        bool Exists { get; }

        DateTime LastUpdateTimeUtc { get; }
    }
}

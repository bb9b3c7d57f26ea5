/*
 * Gives each window handle a session number that stays the same and is held in a concurrent
 * dictionary. A handle whose value is at least 100000 keeps that value. A smaller one gets a
 * random seven-digit number instead. Advance returns the same lookup, and Reset drops every
 * assignment so the next call picks again.
 */
using System;
using System.Collections.Concurrent;
using Cursors;
using Diagnostics2;
using Logging;
using Strings;
using Utilities;

namespace SessionTracking
{

    class SessionIdStore : IHandleCursor
    {
        private ConcurrentDictionary<IntPtr, int> sessionsByHandle;

        public SessionIdStore()
        {
            sessionsByHandle = new ConcurrentDictionary<IntPtr, int>();
        }

        public int GetSessionId(IntPtr handle)
        {
            try
            {
                int session = 0;
                if (sessionsByHandle.TryGetValue(handle, out session))
                {
                    return session;
                }
                session = handle.ToInt32();
                // For example, handle value 6699 is too small, so it gets a random number from
                // 1000000 to 9999998, because Next's upper bound is exclusive.
                if (session < 100000)
                {
                    session = RandomSource.Shared().Next(1000000, 9999999);
                }
                // If another thread stored a number for this handle in the meantime, that one is
                // kept and returned.
                session = sessionsByHandle.GetOrAdd(handle, session);
                return session;
            }
            catch (Exception e)
            {
                Logger.Error(LogCategories.Default(), this, Resources.GetString(39908), e);
            }

            // Reached only after a logged exception; the raw handle value is returned but not
            // stored.
            return handle.ToInt32();
        }

        int IHandleCursor.Advance(IntPtr handle)
        {
            return GetSessionId(handle);
        }

        public void Reset()
        {
            sessionsByHandle.Clear();
        }
    }
}

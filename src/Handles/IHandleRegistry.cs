/*
 * Handle registry contract: register from options, release or clear handles, and enumerate them or
 * get the concurrent handle-to-record map.
 */
namespace Handles
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    internal interface IHandleRegistry
    {
        [System.Runtime.CompilerServices.SpecialName]
        ConcurrentDictionary<nint, HandleRecord> Entries();
        IEnumerable<nint> GetHandles();
        void Release(nint handle);
        void Register(HandleOptions options);
        void Clear();
    }
}

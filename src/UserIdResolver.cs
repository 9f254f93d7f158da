/*
 * Captures the user identifier by invoking the supplied callback once, in the constructor, so the
 * value is never refreshed afterward.
 */
using System;

namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class UserIdResolver : IUserIdResolver
    {
        public string UserId { get; private set; }

        public UserIdResolver(Func<string> resolverFunc)
        {
            UserId = resolverFunc.Invoke();
        }
    }
}

/*
 * Holds pending CommandFuture objects keyed by command GUID until CommandExecutor claims them.
 */
using System;
using System.Collections.Generic;

namespace Melmedex.Modeling.Core.Journaling
{
    public class CommandFutureMap
    {
        private Dictionary<Guid, CommandFuture> _futures;

        public CommandFutureMap()
        {
            _futures = new Dictionary<Guid, CommandFuture>();
        }

        public void AddFuture(Guid commandGuid, CommandFuture cmd)
        {
            // Dictionary.Add throws ArgumentException if the GUID is already pending.
            _futures.Add(commandGuid, cmd);
        }

        public CommandFuture ExtractFuture(Guid commandGuid)
        {
            CommandFuture future = null;
            // A found future is removed before it is returned, so each one is handed out once; an
            // unknown or already-claimed GUID yields null.
            if (_futures.TryGetValue(commandGuid, out future))
            {
                _futures.Remove(commandGuid);
            }
            return future;
        }
    }
}

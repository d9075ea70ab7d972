/*
 * Captures a command's execution delegate together with its argument dictionary and target
 * reference, so the call can run later. Execute invokes the delegate with the stored pair, and the
 * dictionary is kept by reference, so later changes to it are seen.
 */
using System;
using System.Collections.Generic;
using Melmedex.Core.DataModel;

namespace Melmedex.Modeling.Core.Journaling
{
    public class CommandFuture
    {
        public CommandFuture(Action<Dictionary<string, object>, DataReference> executor,
            Dictionary<string, object> args, DataReference createdRef)
        {
            _executor = executor;
            _args = args;
            _modelingObj = createdRef;
        }

        public void Execute()
        {
            _executor(_args, _modelingObj);
        }
        private Action<Dictionary<string, object>, DataReference> _executor;
        private Dictionary<string, object> _args;
        private DataReference _modelingObj;
    }
}

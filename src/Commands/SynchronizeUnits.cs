/*
 * Declares the Modeling command SynchronizeUnits, which has no parameters, forwards to
 * SynchronizeUnitsCommandWrapper and reports no files as modified.
 */
using Melmedex.Core.DataModel;
using System.Collections.Generic;
using System.Linq;
using Melmedex.Modeling.Core.Journaling;
using System;

namespace Melmedex.Modeling.Core.Commands
{
    [ModelingCommand("SynchronizeUnits", Namespace = "Modeling")]
    public class SynchronizeUnits : ModelingCommandBase
    {
        /// <summary>
        /// The command has no parameters, so nothing is added to the arguments.
        /// </summary>
        public override void CollectArguments()
        {
        }

        public override string GetCommandName()
        {
            return nameof(SynchronizeUnits);
        }

        public override ModelingCommandInfo GetModelingCommandInfo()
        {
            Action<Dictionary<string, object>, DataReference> executionFunction =
                ModelingAPICommandWrappers.SynchronizeUnitsCommandWrapper;

            return new ModelingCommandInfo(nameof(SynchronizeUnits), this.GetType(), executionFunction);
        }

        /// <summary>
        /// Returns an empty sequence rather than null, so callers can enumerate the result without
        /// a null check.
        /// </summary>
        public override IEnumerable<string> GetFilesThatAreGoingToBeModified()
        {
            return Enumerable.Empty<string>();
        }
    }
}

/*
 * Declares the Modeling command SynchronizeBackgroundColor, which takes no arguments, forwards to
 * SynchronizeBackgroundColorCommandWrapper and declares that it modifies no files.
 */
using Melmedex.Core.DataModel;
using System.Collections.Generic;
using System.Linq;
using Melmedex.Modeling.Core.Journaling;
using System;

namespace Melmedex.Modeling.Core.Commands
{
    [ModelingCommand("SynchronizeBackgroundColor", Namespace = "Modeling")]
    public class SynchronizeBackgroundColor : ModelingCommandBase
    {
        /// <summary>
        /// Left empty because the command has no parameters to collect.
        /// </summary>
        public override void CollectArguments()
        {
        }

        public override string GetCommandName()
        {
            return nameof(SynchronizeBackgroundColor);
        }

        public override ModelingCommandInfo GetModelingCommandInfo()
        {
            Action<Dictionary<string, object>, DataReference> executionFunction =
                ModelingAPICommandWrappers.SynchronizeBackgroundColorCommandWrapper;

            return new ModelingCommandInfo(nameof(SynchronizeBackgroundColor), this.GetType(), executionFunction);
        }

        /// <summary>
        /// An empty sequence tells callers that no modeling file is affected, unlike
        /// ClearAllDocuments, which reports them all.
        /// </summary>
        public override IEnumerable<string> GetFilesThatAreGoingToBeModified()
        {
            return Enumerable.Empty<string>();
        }
    }

}

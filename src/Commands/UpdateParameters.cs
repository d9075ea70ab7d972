/*
 * Declares the developer-level UpdateParameters command, which passes a Modeling reference and an
 * output slot for a status value to ModelingAPICommandWrappers.UpdateParameters. It works out its
 * affected files from the bound Modeling object: the files associated with that object's document,
 * or none when the reference does not bind to a Modeling.
 */
using Melmedex.Core.DataModel;
using Melmedex.Modeling.Core.Journaling;
using System.Collections.Generic;
using System.Linq;
using Melmedex.Study.Services.Controls.Modeling;
using Melmedex.Study.Core;
using System;
using Melmedex.Core.Commands;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Core.DataSpecs;

namespace Melmedex.Modeling.Core.Commands
{
    [ModelingCommand("UpdateParameters", Namespace = "Modeling", Exposure = ExposureLevel.Developer)]
    public class UpdateParameters : ModelingCommandBase
    {
        internal const string ModelingAnchorArgName = "ModelingAnchor";
        internal const string StatusArgName = "Status";

        /// <summary>
        /// The Modeling data reference to update the parameters of.
        /// </summary>
        [Parameter]
        public DataReference ModelingAnchor;

        /// <summary>
        /// Return slot: the Output object itself, not a value, is placed in the arguments under
        /// Status.
        /// </summary>
        [Parameter(IsReturnValue = true)]
        public Output<object> Status;

        public override void CollectArguments()
        {
            _arguments.Add(ModelingAnchorArgName, ModelingAnchor);
            _arguments.Add(StatusArgName, Status);
        }

        public override string GetCommandName()
        {
            return nameof(UpdateParameters);
        }

        public override ModelingCommandInfo GetModelingCommandInfo()
        {
            Action<Dictionary<string, object>, DataReference> executionFunction =
                ModelingAPICommandWrappers.UpdateParameters;

            return new ModelingCommandInfo(nameof(UpdateParameters), this.GetType(), executionFunction);
        }

        public override IEnumerable<string> GetFilesThatAreGoingToBeModified()
        {
            // The read lock, when taken, covers both the bind and the file lookup, and it is
            // released on leaving the using block, including on the early return.
            using (ContainerLockHelper.TakeReadLockIfNecessary(ModelingAnchor.Container))
            {
                if (ModelingAnchor.TryBind<Melmedex.Study.Services.Controls.Modeling.Modeling>(out var modeling))
                {
                    return ModelingFileHelper.GetAssociatedFiles(modeling.DocumentReference);
                }
            }
            return Enumerable.Empty<string>();
        }
    }
}

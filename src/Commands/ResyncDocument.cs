/*
 * Declares the developer-level ResyncDocument command, whose only argument is the Modeling
 * reference under the ModelingAnchor key, handed to ResyncDocumentCommandWrapper.
 */
using Melmedex.Core.DataModel;
using Melmedex.Modeling.Core.Journaling;
using System;
using System.Collections.Generic;
using Melmedex.Core.Commands;
using Melmedex.Core.DataSpecs;

namespace Melmedex.Modeling.Core.Commands
{
    [ModelingCommand("ResyncDocument", Namespace = "Modeling", Exposure = ExposureLevel.Developer)]
    public class ResyncDocument : ModelingCommandBase
    {
        /// <summary>
        /// Equals the field name ModelingAnchor, which Journal needs in order to set the field by
        /// reflection.
        /// </summary>
        internal const string ModelingAnchorArgName = "ModelingAnchor";

        /// <summary>
        /// The Modeling data reference to resync.
        /// </summary>
        [Parameter]
        public DataReference ModelingAnchor;

        /// <inheritdoc />
        public override bool HandledBackup() => true;

        public override void CollectArguments()
        {
            _arguments.Add(ModelingAnchorArgName, ModelingAnchor);
        }

        public override string GetCommandName()
        {
            return nameof(ResyncDocument);
        }

        public override ModelingCommandInfo GetModelingCommandInfo()
        {
            Action<Dictionary<string, object>, DataReference> executionFunction =
                ModelingAPICommandWrappers.ResyncDocumentCommandWrapper;

            // Because the name comes from nameof, renaming the class keeps the registry key from
            // GetCommandName and the info's Name in step.
            return new ModelingCommandInfo(nameof(ResyncDocument), this.GetType(), executionFunction);
        }
    }
}

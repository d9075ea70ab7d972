/*
 * Declares the developer-level command PublishDiscoveryPhysicsDataToModel, which pairs a Modeling
 * reference with an absolute file path and hands both, under the ModelingAnchor and FilePath keys,
 * to PublishDiscoveryPhysicsDataToModelCommandWrapper.
 */
using Melmedex.Core.DataModel;
using Melmedex.Modeling.Core.Journaling;
using System;
using System.Collections.Generic;
using Melmedex.Core.Commands;
using Melmedex.Core.DataSpecs;

namespace Melmedex.Modeling.Core.Commands
{
    [ModelingCommand("PublishDiscoveryPhysicsDataToModel", Namespace = "Modeling", Exposure = ExposureLevel.Developer)]
    public class PublishDiscoveryPhysicsDataToModel : ModelingCommandBase
    {
        /// <summary>
        /// Argument keys whose values equal the field names below, so ModelingCommandInfo.Journal
        /// can find each field with GetField when it replays the arguments.
        /// </summary>
        internal const string ModelingAnchorArgName = "ModelingAnchor";
        internal const string FilePathArgName = "FilePath";

        /// <summary>
        /// A reference to the Modeling object
        /// </summary>
        [Parameter]
        public DataReference ModelingAnchor;
        /// <summary>
        /// Absolute path to file to update with.
        /// </summary>
        [Parameter]
        public string FilePath;

        /// <inheritdoc />
        public override bool HandledBackup() => true;

        public override void CollectArguments()
        {
            // The order of these entries does not matter to Journal, which sets each field by its
            // key.
            _arguments.Add(ModelingAnchorArgName, ModelingAnchor);
            _arguments.Add(FilePathArgName, FilePath);
        }

        public override string GetCommandName()
        {
            return nameof(PublishDiscoveryPhysicsDataToModel);
        }

        public override ModelingCommandInfo GetModelingCommandInfo()
        {
            Action<Dictionary<string, object>, DataReference> executionFunction =
                ModelingAPICommandWrappers.PublishDiscoveryPhysicsDataToModelCommandWrapper;

            return new ModelingCommandInfo(nameof(PublishDiscoveryPhysicsDataToModel), this.GetType(), executionFunction);
        }
    }
}

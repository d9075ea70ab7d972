/*
 * Declares the developer-level ReloadDocument command, which sends a Modeling reference and an
 * optional replacement path to ReloadModelingDocumentCommandWrapper under the ModelingAnchor and
 * FilePath keys.
 */
using Melmedex.Core.DataModel;
using Melmedex.Modeling.Core.Journaling;
using System;
using System.Collections.Generic;
using Melmedex.Core.Commands;
using Melmedex.Core.DataSpecs;

namespace Melmedex.Modeling.Core.Commands
{
    [ModelingCommand("ReloadDocument", Namespace = "Modeling", Exposure = ExposureLevel.Developer)]
    public class ReloadDocument : ModelingCommandBase
    {
        /// <summary>
        /// The key strings equal the field names, so Journal, which maps keys to fields with
        /// GetField, can rebuild the command.
        /// </summary>
        internal const string ModelingAnchorArgName = "ModelingAnchor";
        internal const string FilePathArgName = "FilePath";

        /// <summary>
        /// The Modeling data reference to reload.
        /// </summary>
        [Parameter]
        public DataReference ModelingAnchor;

        /// <summary>
        /// An optional new path to the document to load.
        /// If not specified, uses the current path.
        /// </summary>
        [Parameter(IsOptional = true)]
        public string FilePath;

        /// <inheritdoc />
        public override bool HandledBackup() => true;

        public override void CollectArguments()
        {
            _arguments.Add(ModelingAnchorArgName, ModelingAnchor);
            // FilePath is added even when the optional parameter was left out, so the wrapper
            // always finds the key, with a null value in that case.
            _arguments.Add(FilePathArgName, FilePath);
        }

        public override string GetCommandName()
        {
            return nameof(ReloadDocument);
        }

        public override ModelingCommandInfo GetModelingCommandInfo()
        {
            Action<Dictionary<string, object>, DataReference> executionFunction =
                ModelingAPICommandWrappers.ReloadModelingDocumentCommandWrapper;

            return new ModelingCommandInfo(nameof(ReloadDocument), this.GetType(), executionFunction);
        }
    }
}

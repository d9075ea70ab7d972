/*
 * Declares the developer-level SetDocumentDisplayName command, which sends a Modeling reference
 * and the new display name to SetDocumentDisplayNameCommandWrapper under the ModelingAnchor and
 * DisplayName keys.
 */
using Melmedex.Core.DataModel;
using Melmedex.Modeling.Core.Journaling;
using System;
using System.Collections.Generic;
using Melmedex.Core.Commands;
using Melmedex.Core.DataSpecs;

namespace Melmedex.Modeling.Core.Commands
{
    [ModelingCommand("SetDocumentDisplayName", Namespace = "Modeling", Exposure = ExposureLevel.Developer)]
    public class SetDocumentDisplayName : ModelingCommandBase
    {
        /// <summary>
        /// Both key strings match their field names. Journal finds fields by these keys, so
        /// renaming one without the other makes GetField return null during journaling.
        /// </summary>
        internal const string ModelingAnchorArgName = "ModelingAnchor";
        internal const string DisplayNameArgName = "DisplayName";

        /// <summary>
        /// The Modeling data reference to change the name for.
        /// </summary>
        [Parameter]
        public DataReference ModelingAnchor;

        /// <summary>
        /// The name to apply. It is collected as given, with no check here for null or empty text.
        /// </summary>
        [Parameter]
        public string DisplayName;

        /// <inheritdoc />
        public override bool HandledBackup() => true;

        public override void CollectArguments()
        {
            _arguments.Add(ModelingAnchorArgName, ModelingAnchor);
            _arguments.Add(DisplayNameArgName, DisplayName);
        }

        public override string GetCommandName()
        {
            return nameof(SetDocumentDisplayName);
        }

        public override ModelingCommandInfo GetModelingCommandInfo()
        {
            Action<Dictionary<string, object>, DataReference> executionFunction =
                ModelingAPICommandWrappers.SetDocumentDisplayNameCommandWrapper;

            return new ModelingCommandInfo(nameof(SetDocumentDisplayName), this.GetType(), executionFunction);
        }
    }
}

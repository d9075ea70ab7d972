/*
 * Describes the developer-level CloseDocument command: its Document reference is collected under
 * the key "Document", and CloseDocumentCommandWrapper is the delegate that a CommandFuture built
 * from this info will call with those arguments.
 */
using Melmedex.Core.DataModel;
using Melmedex.Modeling.Core.Events;
using Melmedex.Modeling.Core.Journaling;
using System;
using System.Collections.Generic;
using Melmedex.Core.Commands;
using Melmedex.Core.DataSpecs;

namespace Melmedex.Modeling.Core.Commands
{
    [ModelingCommand("CloseDocument", Namespace = "Modeling", Exposure = ExposureLevel.Developer)]
    public class CloseDocument : ModelingCommandBase
    {
        /// <summary>
        /// The Modeling data reference to close.
        /// </summary>
        [Parameter]
        public DataReference Document;

        /// <inheritdoc />
        public override bool HandledBackup() => true;

        public override void CollectArguments()
        {
            // The key must stay equal to the field name, because ModelingCommandInfo.Journal looks
            // up each argument key with Type.GetField to set the value back onto a new instance.
            _arguments.Add("Document", Document);
        }

        public override string GetCommandName()
        {
            return "CloseDocument";
        }

        public override ModelingCommandInfo GetModelingCommandInfo()
        {
            Action<Dictionary<string, object>, DataReference> executionFunction =
                ModelingAPICommandWrappers.CloseDocumentCommandWrapper;

            return new ModelingCommandInfo("CloseDocument", this.GetType(), executionFunction);
        }
    }

}

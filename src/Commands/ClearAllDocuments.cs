
/*
 * Registers a developer-level Modeling command named ClearAllDocuments that hands execution to
 * ModelingAPICommandWrappers.ClearDocumentsCommandWrapper, declares no parameters, and reports the
 * whole set from ModelingFileHelper.GetAllModelingFiles as the files it will modify.
 */
using Melmedex.Core.DataModel;
using Melmedex.Modeling.Core.Journaling;
using System;
using System.Collections.Generic;
using Melmedex.Core.DataSpecs;
using Melmedex.Study.Services.Controls.Modeling;

namespace Melmedex.Modeling.Core.Commands
{
    [ModelingCommand("ClearAllDocuments", Namespace = "Modeling", Exposure = ExposureLevel.Developer)]
    public class ClearAllDocuments : ModelingCommandBase
    {
        public override string GetCommandName()
        {
            return nameof(ClearAllDocuments);
        }

        public override ModelingCommandInfo GetModelingCommandInfo()
        {
            Action<Dictionary<string, object>, DataReference> executionFunction =
                ModelingAPICommandWrappers.ClearDocumentsCommandWrapper;

            // Uses the same nameof string as GetCommandName, so the key CommandRegistrar stores
            // this info under and the info's own Name agree.
            return new ModelingCommandInfo(nameof(ClearAllDocuments), this.GetType(), executionFunction);
        }

        public override IEnumerable<string> GetFilesThatAreGoingToBeModified()
        {
            return ModelingFileHelper.GetAllModelingFiles();
        }
    }
}

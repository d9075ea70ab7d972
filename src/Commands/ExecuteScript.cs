/*
 * Declares the Modeling command ExecuteScript, which carries one Script string to
 * ExecuteScriptCommandWrapper and reports every file from ModelingFileHelper.GetAllModelingFiles
 * as about to change.
 */
using Melmedex.Core.DataModel;
using Melmedex.Modeling.Core.Events;
using Melmedex.Modeling.Core.Journaling;
using System.Collections.Generic;
using System;
using Melmedex.Core.Commands;
using Melmedex.Study.Services.Controls.Modeling;

namespace Melmedex.Modeling.Core.Commands
{
    [ModelingCommand("ExecuteScript", Namespace = "Modeling")]
    public class ExecuteScript : ModelingCommandBase
    {
        [Parameter]
        public string Script;

        public override void CollectArguments()
        {
            // "Script" matches the field name, which Journal relies on when it restores arguments
            // by reflection.
            _arguments.Add("Script", Script);
        }

        public override string GetCommandName()
        {
            return nameof(ExecuteScript);
        }

        public override ModelingCommandInfo GetModelingCommandInfo()
        {
            Action<Dictionary<string, object>, DataReference> executionFunction =
                ModelingAPICommandWrappers.ExecuteScriptCommandWrapper;

            return new ModelingCommandInfo(nameof(ExecuteScript), this.GetType(), executionFunction);
        }

        /// <summary>
        /// Returns the complete modeling file list rather than the files of any single document.
        /// </summary>
        public override IEnumerable<string> GetFilesThatAreGoingToBeModified()
        {
            return ModelingFileHelper.GetAllModelingFiles();
        }
    }

}

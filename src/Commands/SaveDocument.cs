/*
 * Journals a save of an existing document to FilePath. With no InternalExecute override the base
 * no-op runs, so this class itself changes nothing in the container; only the future, backup and
 * event steps of ModelingCommandBase.Execute take effect.
 */
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataSpecs;
using Melmedex.Modeling.Core.Journaling;
using System.Collections.Generic;
using CommandWrapper = System.Action<System.Collections.Generic.Dictionary<string, object>, Melmedex.Core.DataModel.DataReference>;

namespace Melmedex.Modeling.Core.Commands
{
  [ModelingCommand("SaveDocument", Namespace = "Modeling", Exposure = ExposureLevel.Public)]
  public class SaveDocument : ModelingCommandBase
  {
    [Parameter]
    public DataReference Document;

    [Parameter]
    public string FilePath;

    public override bool HandledBackup()
    {
      return true;
    }

    public override void CollectArguments()
    {
      // Both keys are literals equal to the field names. GetCommandOutput is not overridden, so
      // the future's return value is null.
      _arguments.Add("Document", Document);
      _arguments.Add("FilePath", FilePath);
    }

    public override string GetCommandName()
    {
      return nameof(SaveDocument);
    }

    public override ModelingCommandInfo GetModelingCommandInfo()
    {
      CommandWrapper wrapper = ModelingAPICommandWrappers.SaveDocumentCommandWrapper;
      return new ModelingCommandInfo(nameof(SaveDocument), GetType(), wrapper);
    }
  }
}

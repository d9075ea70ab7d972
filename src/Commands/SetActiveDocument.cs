/*
 * Journals making a given document the active one. The class does no work of its own in Execute,
 * because InternalExecute keeps the base no-op and GetCommandOutput returns null.
 */
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataSpecs;
using Melmedex.Modeling.Core.Journaling;
using System.Collections.Generic;
using CommandWrapper = System.Action<System.Collections.Generic.Dictionary<string, object>, Melmedex.Core.DataModel.DataReference>;

namespace Melmedex.Modeling.Core.Commands
{
  [ModelingCommand("SetActiveDocument", Namespace = "Modeling", Exposure = ExposureLevel.Public)]
  public class SetActiveDocument : ModelingCommandBase
  {
    [Parameter]
    public DataReference Document;

    public override bool HandledBackup()
    {
      return true;
    }

    public override void CollectArguments()
    {
      // The Document reference is the only argument, stored under the key "Document".
      _arguments.Add("Document", Document);
    }

    public override string GetCommandName()
    {
      return nameof(SetActiveDocument);
    }

    public override ModelingCommandInfo GetModelingCommandInfo()
    {
      CommandWrapper wrapper = ModelingAPICommandWrappers.SetActiveDocumentCommandWrapper;
      return new ModelingCommandInfo(nameof(SetActiveDocument), GetType(), wrapper);
    }
  }
}

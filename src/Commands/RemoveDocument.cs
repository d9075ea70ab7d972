/*
 * Journals removal of a document. Without an InternalExecute override the base no-op runs, and
 * GetCommandOutput stays null, giving the future a null return value. The command records only the
 * Document reference as an argument.
 */
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataSpecs;
using Melmedex.Modeling.Core.Journaling;
using Melmedex.Study.Services.Controls.Modeling;
using System.Collections.Generic;
using CommandWrapper = System.Action<System.Collections.Generic.Dictionary<string, object>, Melmedex.Core.DataModel.DataReference>;

namespace Melmedex.Modeling.Core.Commands
{
  [ModelingCommand("RemoveDocument", Namespace = "Modeling", Exposure = ExposureLevel.Public)]
  public class RemoveDocument : ModelingCommandBase
  {
    [Parameter]
    public DataReference Document;

    public override void CollectArguments()
    {
      _arguments.Add("Document", Document);
    }

    public override string GetCommandName()
    {
      return nameof(RemoveDocument);
    }

    public override ModelingCommandInfo GetModelingCommandInfo()
    {
      CommandWrapper wrapper = ModelingAPICommandWrappers.RemoveDocumentCommandWrapper;
      return new ModelingCommandInfo(nameof(RemoveDocument), GetType(), wrapper);
    }

    /// <summary>
    /// Lists the files that ModelingFileHelper associates with the Document being removed.
    /// </summary>
    public override IEnumerable<string> GetFilesThatAreGoingToBeModified()
    {
      return ModelingFileHelper.GetAssociatedFiles(Document);
    }
  }
}

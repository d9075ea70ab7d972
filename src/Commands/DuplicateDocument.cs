/*
 * Records a duplicate-document request. It adds a new DocumentObject named "Document" to the
 * context container and returns its reference, while the anchor and target file path are kept only
 * as journal arguments. ModelingCommandBase.Execute calls InternalExecute before CollectArguments,
 * so the future created afterwards pairs both arguments with the new reference.
 */
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.DataSpecs;
using Melmedex.Modeling.Core.Journaling;
using Melmedex.Study.Services.Controls.Modeling;
using System.Collections.Generic;
using CommandWrapper = System.Action<System.Collections.Generic.Dictionary<string, object>, Melmedex.Core.DataModel.DataReference>;

namespace Melmedex.Modeling.Core.Commands
{
  [ModelingCommand("DuplicateDocument", Namespace = "Modeling", Exposure = ExposureLevel.Public)]
  public class DuplicateDocument : ModelingCommandBase
  {
    /// <summary>
    /// These are the keys under which the two parameters are stored in _arguments. Being internal,
    /// they can be reached from the rest of the assembly.
    /// </summary>
    internal const string ModelingAnchorArgName = "ModelingAnchor";
    internal const string DuplicatedDocumentFilePathArgName = "DuplicatedDocumentFilePath";

    [Parameter]
    public DataReference ModelingAnchor;

    [Parameter]
    public string DuplicatedDocumentFilePath;

    [Parameter(IsReturnValue = true)]
    public Output<DataReference> DuplicatedDocument;

    private DataReference _docRef;

    public override bool HandledBackup()
    {
      return true;
    }
    public override void InternalExecute(IFullContext context)
    {
      //create the document object
      DataObjectContainer container = context.GetOrCreateContainer();
      DocumentObject documentObject;
      using (container.LockForWrites(context))
      {
        // The write lock covers only the construction; ModelingAnchor and
        // DuplicatedDocumentFilePath are not read here.
        documentObject = new DocumentObject("Document", container);
      }

      _docRef = documentObject.GetDataReference();
      DuplicatedDocument.Set(_docRef);
    }

    public override void CollectArguments()
    {
      // Dictionary.Add throws on a repeated key, which cannot happen here because Initialize gives
      // each Execute a fresh dictionary and each key is added once.
      _arguments.Add(ModelingAnchorArgName, this.ModelingAnchor);
      _arguments.Add(DuplicatedDocumentFilePathArgName, this.DuplicatedDocumentFilePath);
    }

    public override string GetCommandName()
    {
      return nameof(DuplicateDocument);
    }

    public override DataReference GetCommandOutput()
    {
      return _docRef;
    }

    /// <summary>
    /// Returns the journaling information of the command.
    /// </summary>
    /// <returns>Command name, type and journal wrapper</returns>
    public override ModelingCommandInfo GetModelingCommandInfo()
    {
      // The name passed here matches GetCommandName, which CreateFuture uses to find this
      // command's info.
      CommandWrapper wrapper = ModelingAPICommandWrappers.DuplicateDocumentCommandWrapper;
      return new ModelingCommandInfo(nameof(DuplicateDocument), GetType(), wrapper);
    }
  }
}

/*
 * Defines a modeling command that adds a new DocumentObject named "Document" to the context's
 * container and returns its reference. ModelingCommandBase.Execute runs InternalExecute first, so
 * _docRef is set before CreateFuture reads it through GetCommandOutput. No arguments are
 * collected, so the future gets an empty argument dictionary.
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
  [ModelingCommand("CreateDocument", Namespace = "Modeling", Exposure = ExposureLevel.Public)]
  public class CreateDocument : ModelingCommandBase
  {
    [Parameter(IsReturnValue = true)]
    public Output<DataReference> Document;
    private DataReference _docRef;

    public override bool HandledBackup()
    {
      // Constant true, independent of any parameter or state.
      return true;
    }

    public override void InternalExecute(IFullContext context)
    {
      //create the document object
      DataObjectContainer container = context.GetOrCreateContainer();
      DocumentObject documentObject;
      // Construction happens inside the container's write lock, as the base class asks of
      // InternalExecute, and the lock is disposed before the reference is read.
      using (container.LockForWrites(context))
      {
        documentObject = new DocumentObject("Document", container);
      }

      _docRef = documentObject.GetDataReference();
      // The same reference feeds both the returned Output parameter and GetCommandOutput, which
      // CreateFuture passes as the future's return value.
      Document.Set(_docRef);
    }

    public override string GetCommandName()
    {
      return nameof(CreateDocument);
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
      // nameof keeps this name equal to GetCommandName, the key CreateFuture uses to look up
      // command info in the registrar.
      CommandWrapper wrapper = ModelingAPICommandWrappers.CreateNewDocumentCommandWrapper;
      return new ModelingCommandInfo(nameof(CreateDocument), GetType(), wrapper);
    }
  }
}

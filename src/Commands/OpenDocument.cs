/*
 * Defines the open-document modeling command, which creates a new DocumentObject named "Document"
 * in the context container under its write lock and returns the reference through Document.
 * FilePath is not read during execution. It enters the journal as the "FilePath" argument, and the
 * future built by ModelingCommandBase pairs it with the reference from GetCommandOutput.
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
  [ModelingCommand("OpenDocument", Namespace = "Modeling", Exposure = ExposureLevel.Public)]
  public class OpenDocument : ModelingCommandBase
  {
    [Parameter]
    public string FilePath;

    [Parameter(IsReturnValue = true)]
    public Output<DataReference> Document;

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
        documentObject = new DocumentObject("Document", container);
      }

      _docRef = documentObject.GetDataReference();
      Document.Set(_docRef);
    }

    public override void CollectArguments()
    {
      // The key is the literal "FilePath", so renaming the field would not change the recorded
      // key.
      _arguments.Add("FilePath", FilePath);
    }

    public override string GetCommandName()
    {
      return nameof(OpenDocument);
    }

    public override DataReference GetCommandOutput()
    {
      // This is null until InternalExecute runs; Execute calls that first, so CreateFuture sees
      // the new reference.
      return _docRef;
    }

    public override ModelingCommandInfo GetModelingCommandInfo()
    {
      CommandWrapper wrapper = ModelingAPICommandWrappers.OpenDocumentCommandWrapper;
      return new ModelingCommandInfo(nameof(OpenDocument), GetType(), wrapper);
    }
  }
}

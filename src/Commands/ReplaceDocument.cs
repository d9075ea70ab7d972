/*
 * Defines the replace-document command. It creates a new DocumentObject named "Document" under the
 * container's write lock and returns its reference, while FilePath, DocumentToReplace and
 * DeleteFiles are journaled as arguments. The files reported as going to be modified come from
 * DocumentToReplace, not from the new document. Unlike the other document-creating commands, it
 * does not override HandledBackup.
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
  [ModelingCommand("ReplaceDocument", Namespace = "Modeling", Exposure = ExposureLevel.Public)]
  public class ReplaceDocument : ModelingCommandBase
  {
    [Parameter]
    public string FilePath;

    [Parameter]
    public DataReference DocumentToReplace;

    /// <summary>
    /// Both the attribute default and the field initializer are true, so the value is true whether
    /// or not the caller passes it.
    /// </summary>
    [Parameter(IsOptional = true, Default = true)]
    public bool DeleteFiles = true;

    [Parameter(IsReturnValue = true)]
    public Output<DataReference> Document;

    private DataReference _docRef;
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
      _arguments.Add("FilePath", FilePath);
      _arguments.Add("DocumentToReplace", DocumentToReplace);
      // nameof yields "DeleteFiles", so this key follows a field rename, while the two literal
      // keys above do not.
      _arguments.Add(nameof(DeleteFiles), DeleteFiles);
    }

    public override string GetCommandName()
    {
      return nameof(ReplaceDocument);
    }

    public override DataReference GetCommandOutput()
    {
      return _docRef;
    }

    public override ModelingCommandInfo GetModelingCommandInfo()
    {
      CommandWrapper wrapper = ModelingAPICommandWrappers.ReplaceDocumentCommandWrapper;
      return new ModelingCommandInfo(nameof(ReplaceDocument), GetType(), wrapper);
    }

    public override IEnumerable<string> GetFilesThatAreGoingToBeModified()
    {
      // The files are taken from DocumentToReplace, not from the freshly created _docRef.
      return ModelingFileHelper.GetAssociatedFiles(DocumentToReplace);
    }
  }
}

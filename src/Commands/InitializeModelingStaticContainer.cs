using Melmedex.Core.Commands;
using Melmedex.Study.Services.Controls.Modeling;

namespace Melmedex.Modeling.Core.Commands
{
  [SessionCommand("InitializeModelingStaticContainer", Namespace = "Modeling")]
  public class InitializeModelingStaticContainer : ICommand
  {
    public const string CommandName = "InitializeModelingStaticContainer";

    /// <summary>
    /// Execute the command.
    /// </summary>
    /// <param name="context">
    /// Context where the command executes.
    /// </param>
    public void Execute(IFullContext context)
    {
      // The container is registered before static initialization so the add-in can use it during
      // setup.
      ModelingContainerHelper.CreateAndRegisterContainer(context);
      Addin.Instance.StaticInitialization(context.CreateCallbackContext());
    }
  }
}

using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.Events;
using Melmedex.Modeling.Core.Journaling;
using System;
using System.Collections.Generic;
using System.Reflection;
using Melmedex.Study.Core.Helpers;
using System.CodeDom.Compiler;

namespace Melmedex.Modeling.Core.Commands
{
  public class ModelingCommandAttribute : CommandAttribute
  {
    public ModelingCommandAttribute(string name) : base(name)
    {
    }
  }

  /// <summary>
  /// Base implementation of a modeling command
  /// </summary>
  public abstract class ModelingCommandBase : BackupHelperBase, ICommand
  {
    /// <summary>
    /// Returns the command name.
    /// </summary>
    /// <returns></returns>
    public abstract string GetCommandName();

    /// <summary>
    /// Returns the command's name, type and journal wrapper,
    /// so this API can generate a proper CmdLine command
    /// </summary>
    /// <returns>The command information.</returns>
    public abstract ModelingCommandInfo GetModelingCommandInfo();

    private Guid _commandGuid;
    /// <summary>
    /// Keys must be unique per command; adding the same key twice throws from Dictionary.Add.
    /// </summary>
    protected Dictionary<string, object> _arguments;
    /// <summary>
    /// Initializes the command.
    /// </summary>
    private void Initialize()
    {
      _commandGuid = Guid.NewGuid();
      _arguments = new Dictionary<string, object>();
    }

    /// <summary>
    /// Looks the command up by its own name, so GetCommandName must match the registered name or
    /// modelingCommandInfo stays null and the next call throws.
    /// </summary>
    protected void CreateFuture()
    {
      CommandRegistrar commandRegistrar = Addin.Instance.GetCommandRegistrar();
      commandRegistrar.TryGetCommand(GetCommandName(), out ModelingCommandInfo modelingCommandInfo);
      DataReference returnValue = GetCommandOutput();
      // Runs after CollectArguments and InternalExecute, so the future captures the filled
      // argument set and the created document reference.
      CommandFuture commandFuture = modelingCommandInfo.GetNewFuture(_arguments, returnValue);
      commandRegistrar.GetFutures().AddFuture(_commandGuid, commandFuture);
    }

    /// <summary>
    /// Fires an event related to the modeling command that was executed
    /// </summary>
    /// <param name="context"></param>
    protected void FireCommandEvent(IFullContext context)
    {
      // MethodBase.GetCurrentMethod names this method, so the caller string is always the concrete
      // type plus "FireCommandEvent".
      string callerName = string.Format("{0}.{1}", GetType().FullName, MethodBase.GetCurrentMethod().Name);
      var e = new StandardEvent(ModelingCommandInfo.ModelingCommandEventName, GetCommandName(), callerName);
      e.AddData(ModelingCommandInfo.GuidDataString, _commandGuid.ToString());
      // Blocks until subscribers handle the event, so listeners see the command finished before
      // Execute returns.
      context.EventManager.PublishAndWait(e);
    }

    /// <summary>
    /// Execute the command.
    /// </summary>
    /// <param name="context">
    /// Context where the command executes.
    /// </param>
    public void Execute(IFullContext context)
    {
      // Order matters: Initialize gives a fresh guid and empty argument set per run; arguments are
      // collected only after the work succeeds; the future, the backup and the event then all use
      // the same guid.
      Initialize();
      InternalExecute(context);
      CollectArguments();
      CreateFuture();
      base.Backup(context);
      FireCommandEvent(context);
    }

    /// <summary>
    /// This method most run with a read-write lock to support
    /// multithreaded access
    /// </summary>
    public virtual void InternalExecute(IFullContext context)
    {
    }

    /// <summary>
    /// Collects the command arguments for the journal
    /// </summary>
    public virtual void CollectArguments()
    {
    }

    /// <summary>
    /// Only applicable in the modeling commands that produce a DataReference 
    /// (i.e. create a new container or Document)
    /// </summary>
    public virtual DataReference GetCommandOutput()
    {
      return null;
    }

  }
}

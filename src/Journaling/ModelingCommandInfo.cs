/*
 * Pairs a command name and command type with the delegate that carries the command out, and
 * produces CommandFutures bound to that delegate.
 */
using System;
using System.Collections.Generic;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;

namespace Melmedex.Modeling.Core.Journaling
{
    public class ModelingCommandInfo
    {
        public ModelingCommandInfo(string commandName, Type command, Action<Dictionary<string, object>, DataReference> executionFunc)
        {
            Name = commandName;
            _command = command;
            _executionFunc = executionFunc;
        }
        public string Name { get; set; }

        public CommandFuture GetNewFuture(Dictionary<string, object> args, DataReference createdRef)
        {
            return new CommandFuture(_executionFunc, args, createdRef);
        }

        /// <summary>
        /// Rebuilds the command by creating a fresh instance of the stored type, copying each
        /// argument onto the public field whose name equals its key, and passing it to
        /// PretendToInvoke. Every key must name a public field, every value must fit that field's
        /// type, and the context must be an IProtectedContext; otherwise the call throws.
        /// </summary>
        public void Journal(IFullContext context, Dictionary<string, object> arguments)
        {
            ICommand command = (ICommand)Activator.CreateInstance(_command);
            foreach (var arg in arguments)
            {
                var commandFieldInfo = _command.GetField(arg.Key);
                commandFieldInfo.SetValue(command, arg.Value);
            }
            ((IProtectedContext)context).PretendToInvoke(command);
        }

        public const string ModelingCommandEventName = "ModelingCommand";
        public const string GuidDataString = "CommandGuid";
        private Type _command;
        private Action<Dictionary<string, object>, DataReference> _executionFunc;
    }
}

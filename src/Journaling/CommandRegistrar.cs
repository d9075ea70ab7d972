/*
 * Builds the command registry once, at construction, by reflecting over the executing assembly:
 * every type carrying ModelingCommandAttribute is instantiated, and its ModelingCommandInfo is
 * stored under its command name. The registrar also owns the single CommandFutureMap that
 * CommandExecutor extracts from, so futures added there run when a matching ModelingCommand event
 * arrives.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Melmedex.Modeling.Core.Commands;

namespace Melmedex.Modeling.Core.Journaling
{
    public class CommandRegistrar
    {
        public const string CommandNamespace = "Modeling";
        private readonly Dictionary<string, ModelingCommandInfo> _registeredCommands = new ();
        private readonly CommandFutureMap _commandFutureMap = new CommandFutureMap();
        private readonly Dictionary<string, string> _nameMapper = new Dictionary<string, string>();

        public CommandRegistrar()
        {
            List<Type> commands = new List<Type>();
            var assembly = Assembly.GetExecutingAssembly();
            var allTypes = assembly.GetTypes();
            foreach (var type in allTypes)
            {
                var customAttributes = type.GetCustomAttributes(false);
                foreach (var attr in customAttributes)
                {
                    if (attr is ModelingCommandAttribute)
                        commands.Add(type);
                }
            }

            foreach (var commandType in commands)
            {
                // Activator needs a public parameterless constructor. Attributed types that are
                // not ModelingCommandBase are skipped, and two commands returning the same name
                // make Add throw, which aborts construction.
                if (Activator.CreateInstance(commandType) is ModelingCommandBase instance)
                {
                    _registeredCommands.Add(instance.GetCommandName(), instance.GetModelingCommandInfo());
                    // Each name maps to itself.
                    _nameMapper.Add(instance.GetCommandName(), instance.GetCommandName());
                }
            }
        }


        public bool HasCommand(string name)
        {
            return _registeredCommands.ContainsKey(name);
        }

        public bool TryGetCommand(string name, out ModelingCommandInfo mci)
        {
            return _registeredCommands.TryGetValue(name, out mci);
        }

        
        public CommandFutureMap GetFutures()
        {
            return _commandFutureMap;
        }

        public Dictionary<string, string> NameMapper => _nameMapper;
    }
}

// Stand-in for the host framework's command system: attributes, contexts, the registry that runs
// commands and queries by name or as instances (at once, synchronously) and the session journal.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.DataSpecs;
using Melmedex.Core.Events;
using Melmedex.Core.ProgressMonitoring;

namespace Melmedex.Core.Commands
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandAttribute : Attribute
    {
        public CommandAttribute()
        {
        }

        public CommandAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Namespace { get; set; }
        public ExposureLevel Exposure { get; set; }
    }

    public class SessionCommandAttribute : CommandAttribute
    {
        public SessionCommandAttribute(string name) : base(name)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class QueryAttribute : Attribute
    {
        public QueryAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Namespace { get; set; }
        public ExposureLevel Exposure { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ParameterAttribute : Attribute
    {
        public bool IsReturnValue { get; set; }
        public bool IsOptional { get; set; }
        public object Default { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DataEntityMethodForJournalingAttribute : Attribute
    {
        public DataEntityMethodForJournalingAttribute(string addinKey, string entityType, string methodName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DoNotGenerateScriptFromTypeAttribute : Attribute
    {
    }

    public class CommandFailedException : Exception
    {
        public CommandFailedException(string message) : base(message)
        {
        }
    }

    public class UserReadableFailureException : Exception
    {
        public UserReadableFailureException(string message) : base(message)
        {
        }
    }

    public interface ICommand
    {
        void Execute(IFullContext context);
    }

    public interface IQuery
    {
        void Execute(IQueryContext context);
    }

    public interface IQueryContext
    {
        Project Project { get; }
        Session Session { get; }
        EventManager EventManager { get; }
        IDisposable ContainerReadLock(DataContainerReference container);
        CommandAsyncResult InvokeAsync(string name, ArgumentDictionary args);
        CommandAsyncResult InvokeAsync(IQuery query);
        CommandAsyncResult InvokeAsync(InvokeConfiguration configuration, IQuery query);
        CommandAsyncResult InvokeAsync(IProgressMonitor monitor, IQuery query);
    }

    public interface IProtectedContext : IQueryContext
    {
        CommandAsyncResult InvokeAsync(ICommand command);
        CommandAsyncResult InvokeAsync(InvokeConfiguration configuration, ICommand command);
        CommandAsyncResult InvokeAsync(IProgressMonitor monitor, ICommand command);
        CommandAsyncResult InvokeWithValidArgs(string commandName, ArgumentDictionary args);
        void PretendToInvoke(ICommand command);
    }

    public interface IFullContext : IProtectedContext
    {
        IDisposable ContainerWriteLock(DataContainerReference container);
        IFullContext CreateCallbackContext();
        IDisposable DisableRecording();
    }

    public class ArgumentDictionary : Dictionary<string, object>
    {
    }

    public class InvokeConfiguration
    {
        public bool WillBeWaitedFor { get; set; }
        public IProgressMonitor ProgressMonitor { get; set; }

        public InvokeConfiguration Clone()
        {
            return (InvokeConfiguration)MemberwiseClone();
        }
    }

    // The run is over when this is returned; Wait rethrows its failure, if any.
    public class CommandAsyncResult
    {
        internal CommandAsyncResult(Exception failure)
        {
            Failure = failure;
        }

        internal Exception Failure { get; }

        public void Wait()
        {
            if (Failure != null)
            {
                ExceptionDispatchInfo.Capture(Failure).Throw();
            }
        }
    }

    public class Output<T>
    {
        private T _value;

        public void Set(T value)
        {
            _value = value;
        }

        public T Get()
        {
            return _value;
        }

        public override string ToString()
        {
            return _value?.ToString() ?? "null";
        }
    }

    // The context of the running command or query; the session's root context when none runs.
    public static class CurrentContext
    {
        private static readonly List<(IFullContext Context, bool Write)> _stack = new List<(IFullContext, bool)>();

        private static IFullContext Top => _stack.Count > 0 ? _stack[_stack.Count - 1].Context : Session.Current?.RootContext;

        public static IQueryContext AsQueryContext => Top;
        public static IFullContext AsWriteContext => Top;
        public static IProtectedContext AsCommandContext => Top;
        public static EventManager EventManager => EventManager.FrameworkInstance;
        public static bool IsWriteContext => _stack.Count > 0 && _stack[_stack.Count - 1].Write;

        public static IDisposable Use(IFullContext context)
        {
            return Push(context, IsWriteContext);
        }

        internal static IDisposable Push(IFullContext context, bool write)
        {
            _stack.Add((context, write));
            return new Scope(() => _stack.RemoveAt(_stack.Count - 1));
        }
    }

    // Runs an action once, on Dispose.
    internal sealed class Scope : IDisposable
    {
        private Action _onDispose;

        public Scope(Action onDispose)
        {
            _onDispose = onDispose;
        }

        public void Dispose()
        {
            _onDispose?.Invoke();
            _onDispose = null;
        }
    }

    // Every context of a session: the root one, one per run and the callback ones.
    internal class SessionContext : IFullContext
    {
        private readonly Session _session;

        public SessionContext(Session session)
        {
            _session = session;
        }

        public Project Project => _session.Project;
        public Session Session => _session;
        public EventManager EventManager => EventManager.FrameworkInstance;
        private CommandManager Manager => _session.CommandManager;

        public IDisposable ContainerReadLock(DataContainerReference container) => _session.Lock(container);
        public IDisposable ContainerWriteLock(DataContainerReference container) => _session.Lock(container);
        public CommandAsyncResult InvokeAsync(string name, ArgumentDictionary args) => Manager.Invoke(name, args);
        public CommandAsyncResult InvokeWithValidArgs(string commandName, ArgumentDictionary args) => Manager.Invoke(commandName, args);
        public CommandAsyncResult InvokeAsync(IQuery query) => Manager.Run(query);
        public CommandAsyncResult InvokeAsync(InvokeConfiguration configuration, IQuery query) => Manager.Run(query);
        public CommandAsyncResult InvokeAsync(IProgressMonitor monitor, IQuery query) => Manager.Run(query);
        public CommandAsyncResult InvokeAsync(ICommand command) => Manager.Run(command);
        public CommandAsyncResult InvokeAsync(InvokeConfiguration configuration, ICommand command) => Manager.Run(command);
        public CommandAsyncResult InvokeAsync(IProgressMonitor monitor, ICommand command) => Manager.Run(command);
        public void PretendToInvoke(ICommand command) => Manager.Record(command);
        public IDisposable DisableRecording() => Manager.DisableRecording();
        public IFullContext CreateCallbackContext() => new SessionContext(_session);
    }

    // The session's registry of commands and queries (by registered name) and its journal.
    public class CommandManager
    {
        private readonly Session _session;
        private readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        private readonly List<string> _journal = new List<string>();
        private int _runningCommands;
        private int _recordingDisabled;

        internal CommandManager(Session session)
        {
            _session = session;
        }

        public IFullContext RootContext => _session.RootContext;
        public IEnumerable<string> Names => _types.Keys;
        internal IReadOnlyList<string> Journal => _journal;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterAllFromExecutingAssembly()
        {
            foreach (var type in Assembly.GetCallingAssembly().GetTypes())
            {
                var name = RegisteredName(type);
                if (name != null)
                {
                    _types[name] = type;
                }
            }
        }

        public void UnregisterAllFromAssembly(Assembly assembly)
        {
            foreach (var name in _types.Where(p => p.Value.Assembly == assembly).Select(p => p.Key).ToList())
            {
                _types.Remove(name);
            }
        }

        // By full name, else by name alone when exactly one registered type has it; null if none.
        public Type Find(string name)
        {
            if (name != null && _types.TryGetValue(name, out var type))
            {
                return type;
            }
            var matches = _types.Where(p => p.Key.Substring(p.Key.LastIndexOf('.') + 1) == name).ToList();
            return matches.Count == 1 ? matches[0].Value : null;
        }

        // Namespace.Name, or Name without a namespace; a nameless [Command] takes the class name less "Command".
        internal static string RegisteredName(Type type)
        {
            string name, space;
            var command = type.GetCustomAttribute<CommandAttribute>(false);
            var query = type.GetCustomAttribute<QueryAttribute>(false);
            if (command != null)
            {
                name = command.Name;
                space = command.Namespace;
            }
            else if (query != null)
            {
                name = query.Name;
                space = query.Namespace;
            }
            else
            {
                return null;
            }
            if (string.IsNullOrEmpty(name))
            {
                name = type.Name.EndsWith("Command") ? type.Name.Substring(0, type.Name.Length - "Command".Length) : type.Name;
            }
            return string.IsNullOrEmpty(space) ? name : space + "." + name;
        }

        // Creates the command or query registered under the name, sets its public fields from the
        // arguments (key = field name) and runs it. A return value left out gets a fresh Output,
        // which is also put into the arguments under the field name.
        internal CommandAsyncResult Invoke(string name, ArgumentDictionary args)
        {
            var type = Find(name) ?? throw new InvalidOperationException($"No command or query is registered under the name '{name}'.");
            var instance = Activator.CreateInstance(type);
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (args.TryGetValue(field.Name, out var value))
                {
                    field.SetValue(instance, value);
                }
                else if (field.GetCustomAttribute<ParameterAttribute>()?.IsReturnValue == true && IsOutput(field.FieldType))
                {
                    var output = Activator.CreateInstance(field.FieldType);
                    field.SetValue(instance, output);
                    args[field.Name] = output;
                }
            }
            return Run(instance);
        }

        // Runs a command (with a write context) or a query with its own context made current. A
        // top-level command is journaled, once it has succeeded, before what it recorded itself.
        internal CommandAsyncResult Run(object instance)
        {
            var command = instance as ICommand;
            var context = new SessionContext(_session);
            var record = command != null && _runningCommands == 0 && _recordingDisabled == 0;
            var position = _journal.Count;
            if (command != null)
            {
                _runningCommands++;
            }
            try
            {
                using (CurrentContext.Push(context, command != null))
                {
                    if (command != null)
                    {
                        command.Execute(context);
                    }
                    else
                    {
                        ((IQuery)instance).Execute(context);
                    }
                }
            }
            catch (Exception e)
            {
                return new CommandAsyncResult(e);
            }
            finally
            {
                if (command != null)
                {
                    _runningCommands--;
                }
            }
            if (record)
            {
                _journal.Insert(position, JournalLine(command));
            }
            return new CommandAsyncResult(null);
        }

        internal void Record(ICommand command)
        {
            if (_recordingDisabled == 0)
            {
                _journal.Add(JournalLine(command));
            }
        }

        internal IDisposable DisableRecording()
        {
            _recordingDisabled++;
            return new Scope(() => _recordingDisabled--);
        }

        // Name(Field=value, ...) over the [Parameter] fields that hold a value, outputs left out.
        internal static string JournalLine(ICommand command)
        {
            var type = command.GetType();
            var values = type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Where(f => f.IsDefined(typeof(ParameterAttribute), false))
                .Select(f => (f.Name, Value: f.GetValue(command)))
                .Where(p => p.Value != null && !IsOutput(p.Value.GetType()))
                .Select(p => $"{p.Name}={p.Value}");
            return $"{RegisteredName(type) ?? type.Name}({string.Join(", ", values)})";
        }

        private static bool IsOutput(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Output<>);
        }
    }
}

namespace Melmedex.Core.Commands.Standard
{
    // Runs a script file through the scripting engine; the add-in only journals it (PretendToInvoke).
    [Command]
    public class RunScriptCommand : ICommand
    {
        [Parameter]
        public string FilePath;

        public void Execute(IFullContext context)
        {
            Melmedex.Core.Scripting.ScriptingEngineFactory.ExecuteFileOnStartup(FilePath);
        }
    }
}

/*
 * Drives the add-in from a line-based script on standard input. Main starts a Host and feeds it
 * each line until input ends; disposing the host closes the workspace and unloads the add-in.
 * Execute splits a line into words, and Dispatch either handles a fixed verb or passes the line to
 * Invoke. Invoke looks the first word up as a registered command or query and fills its fields
 * from key=value words through Convert. Every step runs inside Run, so a failure is printed and
 * the next line still runs. After each line, PrintJournal prints only the journal and script
 * entries that are new, using two counters kept across calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Melmedex.Core;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.Events;
using Melmedex.Core.Messaging;
using Melmedex.Core.Scripting;
using Melmedex.Core.Units;
using Melmedex.Modeling.Core;
using Melmedex.Modeling.Core.Events;
using Melmedex.Study.Services.Controls.Modeling;
using Melmedex.Study.Services.Tasks.Modeling;
using Melmedex.Study.Tasks;
using Melmedex.UI;
using Melmedex.UI.Interfaces;
using SpaceClaim;

namespace Example
{
    /// <summary>
    /// Does the host's part: starts a session, loads the add-in as the host does, then runs one
    /// input line at a time and prints what comes back and every event the add-in publishes.
    /// </summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// Every line the host prints goes here; the constructor also hands this writer to
        /// FullEmbedding.Log.
        /// </summary>
        private readonly TextWriter _out;
        /// <summary>
        /// _journalPrinted and _scriptsPrinted count the journal entries and executed script files
        /// already printed, so PrintJournal prints each one exactly once.
        /// </summary>
        private int _journalPrinted;
        private int _scriptsPrinted;

        public Session Session { get; }
        public Addin Addin { get; }

        private Host(string[] args, TextWriter output)
        {
            _out = output;
            FullEmbedding.Log = output;
            Session = Session.Start();
            // The loop stops one short of the end, so args[i + 1] is always in range and a
            // trailing --feature with no name is ignored; e.g. {"--feature", "X", "--feature"}
            // enables only X.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--feature")
                {
                    Melmedex.Utilities.Features.Current.Enable(args[i + 1]);
                }
            }
            // Subscribed before the add-in loads, so events published while loading, initialising
            // the project and opening the workspace are printed too.
            EventManager.FrameworkInstance.Published += PrintEvent;

            Addin = new Addin();
            Session.LoadAddin(Addin);
            Addin.Load(new GuiDefineContext());
            Session.InitializeProject();
            UIManager.Instance.OpenWorkspace("ASim");
            _out.WriteLine($"loaded; registered: {Format(Session.CommandManager.Names)}");
            // Prints whatever start-up journaled and moves both counters past it.
            PrintJournal();
        }

        public static Host Start(string[] args, TextWriter output) => new Host(args, output);

        public void Dispose()
        {
            // Closing goes through Run, so a failure there is printed and unloading still happens;
            // the event handler is removed last, so events from closing and unloading are still
            // printed.
            Run(() => UIManager.Instance.CloseWorkspace());
            Session.UnloadAddin();
            _out.WriteLine($"unloaded; registered: {Format(Session.CommandManager.Names)}");
            EventManager.FrameworkInstance.Published -= PrintEvent;
        }

        /// <summary>Runs one input line; a failure is printed and the session goes on.</summary>
        public void Execute(string line)
        {
            // Splits on spaces and drops empty entries, so runs of spaces count as one and no word
            // can hold a space; e.g. "  rename  @3 Wing Tip" gives [rename, @3, Wing, Tip].
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped without an echo, a journal print
            // or an idle raise.
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return;
            }
            _out.WriteLine("> " + line.Trim());
            Run(() => Dispatch(words));
            PrintJournal();
            // Raised after every line, failed ones included, so idle handlers get one turn per
            // input line.
            Melmedex.UI.Toolkit.Application.RaiseIdle();
        }

        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // Reflection calls (Invoke's output Get, Show's property reads, the invoker verb)
                // wrap the real failure in TargetInvocationException; unwrapping reaches the
                // message that caused it. Only the message is printed, not the stack trace.
                while (e is TargetInvocationException && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                _out.WriteLine($"failed: {e.Message}");
            }
        }

        /// <summary>
        /// w[0] is the verb; a verb given too few words throws IndexOutOfRangeException, which Run
        /// prints as a failure.
        /// </summary>
        private void Dispatch(string[] w)
        {
            // Joins every word from the third onward, e.g. [rename, @3, Wing, Tip] gives "Wing
            // Tip"; rename uses it as the new name.
            string rest = string.Join(" ", w.Skip(2));
            switch (w[0])
            {
                case "show":
                    Show(Reference(w[1]));
                    return;
                case "task":
                    // The third word is optional; without it, null is passed.
                    var task = ModelingTaskFactory.Create(Session.RootContext, w[1], w.Length > 2 ? w[2] : null);
                    _out.WriteLine($"task {task.DisplayText} = {task.GetDataReference()}");
                    return;
                case "rename":
                    ModelingTaskFactory.Rename(Bind<Task>(w[1]), rest);
                    return;
                case "dimension":
                    // The value is parsed with the current culture, unlike Convert, which uses the
                    // invariant one; the last two words are the number and its unit.
                    ModelingTaskFactory.SetGeometryDimension(Bind<Task>(w[1]), w[2], new Quantity(double.Parse(w[3]), w[4]), "Length");
                    return;
                case "edit":
                    ModelingTaskHelper.TryGetModelingAnchor(Bind<Task>(w[1]), out var anchor);
                    EventManager.FrameworkInstance.PublishAndWait(new StartedEditingEvent(anchor.GetDataReference()));
                    return;
                case "select":
                    // Publishes a selection of one object, as if that object had been added to the
                    // UI selection.
                    EventManager.FrameworkInstance.PublishAndWait(new UISelectionEvent(new[] { Reference(w[1]) }, UISelectionChange.Added));
                    return;
                case "closeview":
                    UIManager.Instance.GetActiveWorkspace().HideView(ModelingView.ViewName);
                    EventManager.FrameworkInstance.PublishAndWait(new StandardEvent("CloseModelingView", "Geometry", "Host"));
                    return;
                case "return":
                    FullEmbedding.RaiseReturnToAim();
                    return;
                case "editorscript":
                    // Everything after the verb becomes the script text, with spaces between words
                    // kept as single spaces.
                    FullEmbedding.ExecuteScript(string.Join(" ", w.Skip(1)));
                    return;
                case "save":
                    Session.SaveProject(w[1]);
                    return;
                case "open":
                    Session.OpenProject(w[1]);
                    // After opening, reports the modeling container, if one exists, with its
                    // system directory, then whether the add-in initialised modeling.
                    if (ModelingContainerHelper.TryGetContainer(out var opened))
                    {
                        _out.WriteLine($"container {opened.ContainerReference}: system directory {Session.Project.GetUniqueSystemDirectoryName(opened.ContainerReference)}");
                    }
                    _out.WriteLine($"modeling initialised = {Addin.ModelingIsInitialized}");
                    return;
                case "pref":
                    // The value is every word after the key, so it may contain spaces.
                    Session.PreferenceManager.SetValue(w[1], string.Join(" ", w.Skip(2)));
                    return;
                case "units":
                    Session.SetUnitSystem(w[1]);
                    return;
                case "scriptversion":
                    var e = new StandardEvent("ScriptVersionChanged", "Scripting", "Host");
                    // Version.Parse needs at least major.minor, e.g. "1.2" or "1.2.3"; anything
                    // else fails the line.
                    e.AddData("OldScriptVersion", Version.Parse(w[1]));
                    e.AddData("NewScriptVersion", Version.Parse(w[2]));
                    EventManager.FrameworkInstance.PublishAndWait(e);
                    return;
                case "containers":
                    foreach (var container in Session.Project.Containers)
                    {
                        _out.WriteLine($"container {container.ContainerReference}: {container.TypeKey}");
                    }
                    return;
                case "editor":
                    _out.WriteLine($"editor documents = {Format(FullEmbedding.Documents)}, active = {FullEmbedding.ActiveDocumentKey ?? "null"}, mode = {FullEmbedding.CurrentMode}");
                    // Only documents that hold scripts get a line of their own.
                    foreach (var document in FullEmbedding.Documents.Where(d => d.Scripts.Count > 0))
                    {
                        _out.WriteLine($"editor {document.Key} scripts = {Format(document.Scripts)}");
                    }
                    return;
                case "closeworkspace":
                    UIManager.Instance.CloseWorkspace();
                    return;
                case "openworkspace":
                    UIManager.Instance.OpenWorkspace(w[1]);
                    return;
                case "resize":
                    // Both sizes go through int.Parse, so a non-integer fails the line.
                    UIManager.Instance.GetActiveWorkspace().ResizeView(ModelingView.ViewName, int.Parse(w[1]), int.Parse(w[2]));
                    return;
                case "invoker":
                    // Single throws unless exactly one type in the add-in's assembly has this
                    // simple name. The type's static InvokeAndWait(IQueryContext) is then called
                    // with the root context, and its result is printed.
                    var invoker = typeof(Addin).Assembly.GetTypes().Single(t => t.Name == w[1]);
                    _out.WriteLine($"{w[1]}.InvokeAndWait = {Format(invoker.GetMethod("InvokeAndWait", new[] { typeof(IQueryContext) }).Invoke(null, new object[] { Session.RootContext }))}");
                    return;
                default:
                    // Any other verb is taken as a command or query name, with the remaining words
                    // as key=value arguments.
                    Invoke(w[0], w.Skip(1));
                    return;
            }
        }

        /// <summary>
        /// Builds an argument dictionary keyed by public field name from key=value words, adds
        /// empty outputs, runs the command or query by name on the root context, then prints every
        /// Output field found in the dictionary.
        /// </summary>
        private void Invoke(string name, IEnumerable<string> arguments)
        {
            Type type = Session.CommandManager.Find(name);
            if (type == null)
            {
                _out.WriteLine($"no command or query is registered as {name}");
                return;
            }
            var args = new ArgumentDictionary();
            foreach (var argument in arguments)
            {
                // Only the first '=' splits, so Name=a=b gives key Name and value "a=b". A word
                // with no '=' gives -1 here, and Substring(0, -1) throws, which fails the line.
                int equals = argument.IndexOf('=');
                string key = argument.Substring(0, equals);
                // The key must match a public field name exactly, case included.
                FieldInfo field = type.GetField(key) ?? throw new ArgumentException($"{name} has no parameter {key}");
                args[key] = Convert(argument.Substring(equals + 1), field.FieldType);
            }
            // An optional output gets a fresh Output, as CreateAimPrototypingContainerInvoker hands one in;
            // the framework gives the return values theirs.
            foreach (var field in type.GetFields().Where(f => f.FieldType.Name.StartsWith("Output") && !args.ContainsKey(f.Name)
                                                              && f.GetCustomAttribute<ParameterAttribute>()?.IsReturnValue != true))
            {
                // The Output type must have a parameterless constructor for this to succeed.
                args[field.Name] = Activator.CreateInstance(field.FieldType);
            }
            // Wait is called so the run has finished before its outputs are read below.
            Session.RootContext.InvokeAsync(name: name, args: args).Wait();
            foreach (var field in type.GetFields().Where(f => f.FieldType.Name.StartsWith("Output")))
            {
                if (args.TryGetValue(field.Name, out var output))
                {
                    // The value comes from calling Get through reflection; an output that is null
                    // or has no Get prints "null".
                    _out.WriteLine($"{field.Name} = {Format(output?.GetType().GetMethod("Get")?.Invoke(output, null))}");
                }
            }
        }

        private object Convert(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(DataReference))
            {
                return Reference(text);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type))
            {
                // Arrays take their element type, and other collections take their first generic
                // argument; whichever is taken, the result is a List of that element type.
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                // Empty items are dropped, so "a,,b" gives two items and an empty text gives an
                // empty list.
                foreach (var item in text.Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    list.Add(Convert(item, element));
                }
                return list;
            }
            // The invariant culture makes "1.5" parse the same on any machine.
            return System.Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        private DataReference Reference(string text)
        {
            // Accepts "@12" or "12"; TrimStart drops every leading '@'. A non-number fails in
            // long.Parse, and an unknown id fails with "no object".
            return Session.Project.FindReference(long.Parse(text.TrimStart('@')))
                ?? throw new ArgumentException($"no object {text}");
        }

        private T Bind<T>(string text) where T : class
        {
            // A reference that resolves to null and one that resolves to the wrong type both fail
            // with the same message.
            return Session.Project.Resolve(Reference(text)) as T ?? throw new ArgumentException($"{text} is not a {typeof(T).Name}");
        }

        private void Show(DataReference reference)
        {
            object value = Session.Project.Resolve(reference);
            _out.WriteLine($"{reference} {value.GetType().Name}");
            // Prints the public, non-indexed properties in name order; a getter that throws stops
            // the listing after the lines already printed.
            foreach (var property in value.GetType().GetProperties().OrderBy(p => p.Name))
            {
                if (property.GetIndexParameters().Length == 0)
                {
                    _out.WriteLine($"  {property.Name} = {Format(property.GetValue(value))}");
                }
            }
        }

        private static string Format(object value, int depth = 0)
        {
            // Values are formatted recursively: null, strings, dictionaries as {k: v} and other
            // sequences as [..], then either ToString or TypeName(Prop=value, ...).
            switch (value)
            {
                case null:
                    return "null";
                // Strings are matched before IEnumerable, because a string is also a sequence of
                // chars.
                case string text:
                    return text;
                // Dictionaries are matched before IEnumerable, so they print as key: value pairs
                // rather than as entry objects.
                case IDictionary dictionary:
                    return "{" + string.Join(", ", dictionary.Keys.Cast<object>().Select(k => $"{k}: {Format(dictionary[k], depth + 1)}")) + "}";
                case IEnumerable items:
                    return "[" + string.Join(", ", items.Cast<object>().Select(i => Format(i, depth + 1))) + "]";
            }
            Type type = value.GetType();
            // A type counts as self-describing if its ToString is overridden anywhere below
            // object; structs count too, since ValueType overrides it. Past nesting depth 9 every
            // value falls back to ToString, so an object whose property points back to itself
            // stops after ten levels.
            if (type.IsPrimitive || type.IsEnum || depth > 9 || type.GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object))
            {
                return System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            var properties = type.GetProperties().Where(p => p.GetIndexParameters().Length == 0);
            return type.Name + "(" + string.Join(", ", properties.Select(p => $"{p.Name}={Format(p.GetValue(value), depth + 1)}")) + ")";
        }

        private void PrintEvent(IEvent e)
        {
            // A message prints its type and text; any other event prints only its name.
            if (e is StandardMessageEvent message)
            {
                _out.WriteLine($"message {message.MessageType}: {message.Message}");
                return;
            }
            _out.WriteLine($"event {e.Name}");
        }

        private void PrintJournal()
        {
            // Both loops resume from the saved counters, so each call prints only the entries
            // added since the previous call.
            for (; _journalPrinted < Session.Journal.Count; _journalPrinted++)
            {
                _out.WriteLine($"journal: {Session.Journal[_journalPrinted]}");
            }
            for (; _scriptsPrinted < ScriptingEngineFactory.ExecutedFiles.Count; _scriptsPrinted++)
            {
                _out.WriteLine($"script run: {ScriptingEngineFactory.ExecutedFiles[_scriptsPrinted]}");
            }
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            // The using block disposes the host even if an exception escapes Execute, so the
            // add-in is still unloaded.
            using (var host = Host.Start(args, Console.Out))
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    host.Execute(line);
                }
            }
            // Always returns 0; a failed line shows only in the printed output.
            return 0;
        }
    }
}

// Stand-in for PowerShell's runspace API (System.Management.Automation.Runspaces): session state,
// commands, runspaces and pipelines; not the published library. Written from this project's
// callers: only the members they use. Commands come from the modules that the session state
// imports (MsolModule.cs holds MSOnline).
namespace System.Management.Automation.Runspaces
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// What a runspace starts with: here, the modules to import.
    /// </summary>
    public class InitialSessionState
    {
        internal readonly List<string> m_lstModules = new List<string>();

        public static InitialSessionState CreateDefault()
        {
            return new InitialSessionState();
        }

        public void ImportPSModule(string[] name)
        {
            m_lstModules.AddRange(name);
        }
    }

    /// <summary>
    /// A named parameter with its value.
    /// </summary>
    public sealed class CommandParameter
    {
        public CommandParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    /// <summary>
    /// The parameters of one command.
    /// </summary>
    public sealed class CommandParameterCollection : Collection<CommandParameter>
    {
    }

    /// <summary>
    /// One command to run, by name, with its parameters.
    /// </summary>
    public sealed class Command
    {
        public Command(string command)
        {
            CommandText = command;
            Parameters = new CommandParameterCollection();
        }

        public string CommandText { get; }

        public CommandParameterCollection Parameters { get; }
    }

    /// <summary>
    /// The commands of a pipeline.
    /// </summary>
    public sealed class CommandCollection : Collection<Command>
    {
    }

    /// <summary>
    /// Creates runspaces.
    /// </summary>
    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(InitialSessionState initialSessionState)
        {
            return new Runspace(initialSessionState);
        }
    }

    /// <summary>
    /// A PowerShell session: its imported commands and the state they keep between pipelines
    /// (such as the account that Connect-MsolService signed in).
    /// </summary>
    public class Runspace : IDisposable
    {
        private readonly InitialSessionState m_objInitialState;
        private bool m_bOpen;
        private bool m_bMsOnline;

        internal Runspace(InitialSessionState p_objInitialState)
        {
            m_objInitialState = p_objInitialState;
        }

        /// <summary>
        /// Account that the MSOnline module is connected as, or null.
        /// </summary>
        internal string m_strMsolAccount;

        /// <summary>
        /// Imports the modules; a module that does not exist fails the open.
        /// </summary>
        public void Open()
        {
            foreach (string strModule in m_objInitialState.m_lstModules)
            {
                if (!string.Equals(strModule, "MSOnline", StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("The module '" + strModule + "' was not loaded because no valid module file was found.");
                }
                m_bMsOnline = true;
            }
            m_bOpen = true;
        }

        public Pipeline CreatePipeline()
        {
            if (!m_bOpen)
            {
                throw new InvalidOperationException("The runspace is not open.");
            }
            return new Pipeline(this);
        }

        public void Close()
        {
            m_bOpen = false;
            m_strMsolAccount = null;
        }

        public void Dispose()
        {
            Close();
        }

        internal Collection<PSObject> Run(Command p_objCommand, PipelineReader<object> p_objErrors)
        {
            Collection<PSObject> colOutput = m_bMsOnline ? MsolModule.Run(this, p_objCommand, p_objErrors) : null;
            if (colOutput == null)
            {
                throw new InvalidOperationException("The term '" + p_objCommand.CommandText + "' is not recognized as the name of a cmdlet, function, script file, or operable program.");
            }
            return colOutput;
        }
    }

    /// <summary>
    /// Commands run in a runspace; errors that do not stop them go to the error stream.
    /// </summary>
    public class Pipeline
    {
        private readonly Runspace m_objRunspace;

        internal Pipeline(Runspace p_objRunspace)
        {
            m_objRunspace = p_objRunspace;
            Commands = new CommandCollection();
            Error = new PipelineReader<object>();
        }

        public CommandCollection Commands { get; }

        public PipelineReader<object> Error { get; }

        /// <summary>
        /// Runs the commands in turn and returns what the last one wrote.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            Collection<PSObject> colOutput = new Collection<PSObject>();
            foreach (Command objCommand in Commands)
            {
                colOutput = m_objRunspace.Run(objCommand, Error);
            }
            return colOutput;
        }
    }

    /// <summary>
    /// A stream of objects that a pipeline wrote, read once.
    /// </summary>
    public class PipelineReader<T>
    {
        private readonly List<T> m_lstItems = new List<T>();

        internal void Write(T p_objItem)
        {
            m_lstItems.Add(p_objItem);
        }

        public Collection<T> ReadToEnd()
        {
            Collection<T> colItems = new Collection<T>(new List<T>(m_lstItems));
            m_lstItems.Clear();
            return colItems;
        }
    }
}

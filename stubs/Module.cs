// Stand-in for the MVE framework (Zcu.Mve.Core): a plain module with ports and data flowing
// through links, as far as the modules of this project use it. Not the framework itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zcu.Mve.Core
{
    /// <summary>
    /// Describes a port of a module.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PortInfoAttribute : Attribute
    {
        public PortInfoAttribute(string port, string description)
        {
            Port = port;
            Description = description;
        }

        public string Port { get; private set; }

        public string Description { get; private set; }
    }

    /// <summary>
    /// Describes a module: its author, what it does and its icon.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleInfoAttribute : Attribute
    {
        public ModuleInfoAttribute(string author, string description)
        {
            Author = author;
            Description = description;
        }

        public string Author { get; private set; }

        public string Description { get; private set; }

        public string IconName { get; set; }
    }

    /// <summary>
    /// An output of a module; holds the data last set on it.
    /// </summary>
    public class OutPort
    {
        public object Data { get; internal set; }

        /// <summary>
        /// True when the data was last set as the same as before.
        /// </summary>
        public bool SameAsBefore { get; internal set; }
    }

    /// <summary>
    /// An input of a module; Link is the out port it is linked to, null while nothing is linked.
    /// </summary>
    public class InPort
    {
        public OutPort Link { get; internal set; }
    }

    /// <summary>
    /// Base class of the modules: the host links their ports and runs them.
    /// </summary>
    public abstract class Module
    {
        Dictionary<string, InPort> inPorts = new Dictionary<string, InPort>();
        Dictionary<string, OutPort> outPorts = new Dictionary<string, OutPort>();
        object[] settings;

        /// <summary>
        /// Links the out port of one module to the in port of another.
        /// </summary>
        public static void Connect(Module source, string outPort, Module target, string inPort)
        {
            target.GetInPort(inPort).Link = source.GetOutPort(outPort);
        }

        protected void AddInPort(string name, Type type)
        {
            AddInPort(name, type, true);
        }

        protected void AddInPort(string name, Type type, bool required)
        {
            inPorts.Add(name, new InPort());
        }

        protected void AddOutPort(string name, Type type)
        {
            outPorts.Add(name, new OutPort());
        }

        public InPort GetInPort(string name)
        {
            return inPorts[name];
        }

        public OutPort GetOutPort(string name)
        {
            return outPorts[name];
        }

        protected object GetInput(string name)
        {
            OutPort link = GetInPort(name).Link;
            return link == null ? null : link.Data;
        }

        protected void SetOutput(string name, object data)
        {
            SetOutput(name, data, false);
        }

        protected void SetOutput(string name, object data, bool sameAsBefore)
        {
            OutPort port = GetOutPort(name);
            port.Data = data;
            port.SameAsBefore = sameAsBefore;
        }

        /// <summary>
        /// True when every linked input was last set as the same as before.
        /// </summary>
        protected bool IsAllDataSame()
        {
            return inPorts.Values.All(p => p.Link == null || p.Link.SameAsBefore);
        }

        /// <summary>
        /// True when the public properties hold the values of the previous execution.
        /// </summary>
        protected bool IsAllUserSettingsSame()
        {
            return settings != null && settings.SequenceEqual(ReadSettings());
        }

        object[] ReadSettings()
        {
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => p.GetValue(this, null)).ToArray();
        }

        protected void WriteLog(string name, object value)
        {
            Console.WriteLine(GetType().Name + ": " + name + " = " + value);
        }

        protected void WriteDebug(string text)
        {
            Console.WriteLine(GetType().Name + ": " + text);
        }

        /// <summary>
        /// Executes the module as the host does, and keeps its settings for the next execution.
        /// </summary>
        public void Run()
        {
            Execute();
            settings = ReadSettings();
        }

        public abstract void Execute();
    }
}

// Stand-in for the OPC DA/AE server framework's command space and event space, which cannot be had here.
using System;
using System.Collections.Generic;
using Bis.Core;
using Bosch.BIS.CommonRequirementsInterfaces;
using OpcServerFramework;

namespace OpcServerFrameworkImpl
{
    #region Command space

    /// <summary>
    /// Holds the detector types of the command space by name.
    /// </summary>
    public class CmdItem
    {
        private readonly List<IDetectorType> detectorTypes = new List<IDetectorType>();

        public IList<IDetectorType> DetectorTypes
        {
            get { return detectorTypes; }
        }

        public IDetectorType CreateNewDetectorType(string name)
        {
            IDetectorType detectorType = new DetectorType(name);
            detectorTypes.Add(detectorType);
            return detectorType;
        }

        /// <returns>null when no detector type has that name</returns>
        public IDetectorType GetDetectorType(string name)
        {
            return detectorTypes.Find(detectorType => detectorType.Name == name);
        }
    }

    public class DetectorType : IDetectorType
    {
        public DetectorType(string name)
        {
            Name = name;
            Commands = new List<ICommand>();
        }

        #region IDetectorType Members

        public string Name { get; private set; }
        public IList<ICommand> Commands { get; private set; }

        public ICommand CreateNewCommand(string name, string displayName, string description)
        {
            ICommand command = new Command(name, displayName, description);
            Commands.Add(command);
            return command;
        }

        #endregion
    }

    public class Command : ICommand
    {
        public Command(string name, string displayName, string description)
        {
            Name = name;
            DisplayName = displayName;
            Description = description;
            Parameters = new List<CommandParameter>();
        }

        #region ICommand Members

        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
        public IList<CommandParameter> Parameters { get; private set; }

        public CommandParameter CreateNewParameter(string name, string displayName, string description, CommandParameterType type)
        {
            CommandParameter parameter = new CommandParameter { Name = name, DisplayName = displayName, Description = description, Type = type };
            Parameters.Add(parameter);
            return parameter;
        }

        #endregion
    }

    /// <summary>
    /// A command that a host sends to the server, with its parameter values by name.
    /// </summary>
    public class CommandValue : ICommandValue
    {
        private readonly IDictionary<string, string> parameterValues;

        public CommandValue(string name, IDictionary<string, string> parameterValues)
        {
            Name = name;
            this.parameterValues = parameterValues;
        }

        #region ICommandValue Members

        public string Name { get; private set; }

        public CommandParameterValue GetParameterValue(string name)
        {
            string value;
            if (parameterValues.TryGetValue(name, out value))
            {
                return new CommandParameterValue { Value = value };
            }
            return null;
        }

        #endregion
    }

    #endregion

    #region Event space

    public class AeCategory : IAeCategory
    {
        public AeCategory(string name)
        {
            Name = name;
            Attributes = new Dictionary<string, Type>();
        }

        #region IAeCategory Members

        public string Name { get; private set; }
        public IDictionary<string, Type> Attributes { get; private set; }
        public event Action<IAeEvent> Fired;

        public void CreateNewAttribute(string name, Type type)
        {
            Attributes.Add(name, type);
        }

        public IAeEvent PrepareAeEvent(ICombiLeaf leaf, BisState state)
        {
            return new AeEvent(this, leaf, state);
        }

        #endregion

        internal void Deliver(IAeEvent aeEvent)
        {
            Action<IAeEvent> fired = Fired;
            if (fired != null)
            {
                fired(aeEvent);
            }
        }
    }

    public class AeEvent : IAeEvent
    {
        private readonly AeCategory category;

        public AeEvent(AeCategory category, ICombiLeaf leaf, BisState state)
        {
            this.category = category;
            Leaf = leaf;
            State = state;
        }

        #region IAeEvent Members

        public IAeCategory Category
        {
            get { return category; }
        }

        public ICombiLeaf Leaf { get; private set; }
        public BisState State { get; private set; }

        public void Fire()
        {
            BisLogger.Instance.WriteNormal("Event in '{0}' on '{1}': state {2}", category.Name, Leaf.QualifiedName, (ulong)State);
            category.Deliver(this);
        }

        #endregion
    }

    #endregion
}

// Stand-in for the OPC DA/AE server framework's interfaces, which cannot be had here: the members that
// DemoOpcServer calls, and the read side that example/ and the tests use to see what it built.
using System;
using System.Collections.Generic;
using Bosch.BIS.CommonRequirementsInterfaces;

namespace OpcServerFramework
{
    public interface IOpcServerFrameworkDefinitions
    {
        Guid AeGuid { get; }
        Guid DaGuid { get; }
        string Description { get; }
        string ProgId { get; }
        bool WaitUntilOnStartReturnedBeforeSendingCommands { get; }
    }

    #region Data-access tree

    public interface ICombiItem
    {
        string Name { get; }

        /// <summary>
        /// The dotted path below the root, such as "Plant.Line1.Temperature".
        /// </summary>
        string QualifiedName { get; }
    }

    public interface ICombiNode : ICombiItem
    {
        int NbNodes { get; }
        int NbLeaves { get; }
        ICombiNode GetNode(int index);
        ICombiLeaf GetLeaf(int index);

        /// <returns>null when this node has no such child</returns>
        ICombiNode GetNode(string name);

        /// <returns>null when this node has no such leaf</returns>
        ICombiLeaf GetLeaf(string name);

        ICombiNode CreateNewNode(string name);
        ICombiLeaf CreateNewLeaf(IDetectorType detectorType, string name, Hierarchy hierarchy);
    }

    public interface ICombiLeaf : ICombiItem
    {
        Hierarchy Hierarchy { get; set; }
        IDetectorType DetectorType { get; }

        /// <summary>
        /// The last value written to the item, null before the first write.
        /// </summary>
        string Value { get; }
    }

    #endregion

    #region Command space

    public enum CommandParameterType
    {
        Numerical,
        String
    }

    public class CommandParameter
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public CommandParameterType Type { get; set; }
    }

    public interface IDetectorType
    {
        string Name { get; }
        IList<ICommand> Commands { get; }
        ICommand CreateNewCommand(string name, string displayName, string description);
    }

    public interface ICommand
    {
        string Name { get; }
        string DisplayName { get; }
        string Description { get; }
        IList<CommandParameter> Parameters { get; }
        CommandParameter CreateNewParameter(string name, string displayName, string description, CommandParameterType type);
    }

    public class CommandParameterValue
    {
        public string Value { get; set; }
    }

    /// <summary>
    /// A command as a client sends it: its name and a value for each of its parameters.
    /// </summary>
    public interface ICommandValue
    {
        string Name { get; }

        /// <returns>null when the command carries no such parameter</returns>
        CommandParameterValue GetParameterValue(string name);
    }

    #endregion

    #region Event space

    public interface IAeCategory
    {
        string Name { get; }
        IDictionary<string, Type> Attributes { get; }

        /// <summary>
        /// Raised for each event of this category that is fired.
        /// </summary>
        event Action<IAeEvent> Fired;

        void CreateNewAttribute(string name, Type type);
        IAeEvent PrepareAeEvent(ICombiLeaf leaf, BisState state);
    }

    public interface IAeEvent
    {
        IAeCategory Category { get; }
        ICombiLeaf Leaf { get; }
        BisState State { get; }
        void Fire();
    }

    #endregion
}

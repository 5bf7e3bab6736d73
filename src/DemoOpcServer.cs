/*
 * Builds a demo OPC server from DemoOpcServer.xml, which is read from beside the running assembly.
 * Helper reads DaItem paths with optional detector type names, and DemoOpcServer turns each
 * dot-separated path into a chain of nodes ending in a leaf. Items whose detector type is empty or
 * unresolved get a default type that has numeric and string set-value commands. After each new
 * leaf, every leaf's hierarchy level is recomputed from how many of its ancestors hold a single
 * child. On start, each timed value sequence writes its values to the matching items and raises
 * events for numeric values, and received commands write their parameter to the addressed item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml;

using Global;
using Bosch.BIS.CommonRequirementsInterfaces;
using OpcServerFramework;
using OpcServerFrameworkImpl;
using Bis.Core;

namespace DemoOpcServer
{
    /// <summary>
    /// One step of a timed sequence: the dot-separated item path and the value string to write to
    /// it, both required non-empty by LoadLeafsWithValues.
    /// </summary>
    public struct LeafWithValue
    {
        public string leafName;
        public string leafValue;
    }
    
    public static class Helper
    {
        public static string CurrentDirectory
        {
            // Uses the folder of the assembly file holding this code, not the process working
            // directory, so the XML is found wherever the process is started from.
            get { return new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName; }
        }

        public static string DemoOpcServerFilePath
        {
            get { return Path.Combine(CurrentDirectory, "DemoOpcServer.xml"); }
        }

        /// <summary>
        /// Example "1, 3-5; 7..8" gives 1, 3, 4, 5, 7, 8, with single numbers listed before
        /// expanded ranges and duplicates kept.
        /// </summary>
        public static List<uint> ParseNumberString(string numberString)
        {
            List<uint> results = new List<uint>();

            List<string> rangeStrings = new List<string>();

            // Spaces are removed first so that "3 - 5" still parses as the range 3-5.
            numberString = numberString.Replace(" ", "");

            string[] numbers = numberString.Split(',', ';');


            // Build list of numbers
            foreach (string number in numbers)
            {
                // Range tokens are only collected here and expanded after all single numbers, so
                // singles come first in the result whatever their order in the input.
                if (number.Contains("-") || number.Contains(".."))
                {
                    rangeStrings.Add(number);
                }
                else
                {
                    uint temp;
                    // Empty or non-numeric tokens, such as one left by a trailing comma, are
                    // dropped silently.
                    if (UInt32.TryParse(number, out temp))
                    {
                        results.Add(temp);
                    }
                }
            }

            // Build list of numbers from the ranges
            foreach (string rangeString in rangeStrings)
            {
                string[] range = rangeString.Split(new string[] { "..", "-" }, StringSplitOptions.RemoveEmptyEntries);

                // Only tokens with exactly two non-empty parts count, so "5-" and "1-2-3" are
                // ignored.
                if (range.GetLength(0) == 2)
                {
                    uint startNumber;
                    uint endNumber;

                    if (UInt32.TryParse(range[0], out startNumber) && UInt32.TryParse(range[1], out endNumber))
                    {
                        // Inclusive on both ends; a reversed range such as 5-3 adds nothing.
                        for (uint i = startNumber; i <= endNumber; i++)
                        {
                            results.Add(i);
                        }
                    }
                }
            }


            return results;
        }

        /// <summary>
        /// Maps each non-empty DaItem Path to its DetectorType attribute, which is empty when
        /// absent; keys come back sorted, so CreateItems adds leaves in sorted path order rather
        /// than file order.
        /// </summary>
        public static SortedList<string, string> LoadDaItems()
        {
            SortedList<string, string> result = new SortedList<string, string>();


            using (FileStream xmlFile = new FileStream(DemoOpcServerFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlDocument xDocument = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                xDocument.XmlResolver = null;
                xDocument.Load(xmlFile);

                //check for <DaItem> nodes
                foreach (XmlNode xNode in xDocument.SelectNodes("DemoOpcServer/DaItems/DaItem"))
                {
                    // reads 'Path' Attribute
                    string path = xNode.GetSafeAttribute("Path");

                    if (!String.IsNullOrEmpty(path))
                    {
                        // reads 'DetectorType' Attribute
                        string detectorType = xNode.GetSafeAttribute("DetectorType");

                        // Add throws on a repeated Path, so a duplicate DaItem makes loading fail.
                        result.Add(path, detectorType);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the same file again and builds one ValueChanger per DaItemValues element, keeping
        /// its DaItemValue steps in file order.
        /// </summary>
        public static List<ValueChanger> LoadLeafsWithValues()
        {
            List<ValueChanger> result = new List<ValueChanger>();

            using (FileStream xmlFile = new FileStream(DemoOpcServerFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlDocument xDocument = new XmlDocument();
                xDocument.XmlResolver = null;
                xDocument.Load(xmlFile);

                foreach (XmlNode xNode in xDocument.SelectNodes("DemoOpcServer/DaItemValues"))
                {
                    ValueChanger valueChanger = new ValueChanger();

                    if (xNode != null)
                    {
                        long delay;
                        // A missing or unparseable Delay leaves the ValueChanger at zero, and Loop
                        // stays false in the same way.
                        if (Int64.TryParse(xNode.GetSafeAttribute("Delay"), out delay))
                        {
                            valueChanger.Delay = delay;
                        }

                        bool loop;
                        if (Boolean.TryParse(xNode.GetSafeAttribute("Loop"), out loop))
                        {
                            valueChanger.Loop = loop;
                        }
                         
                        foreach (XmlNode valueNode in xNode.SelectNodes("DaItemValue"))
                        {
                            LeafWithValue leafWithValue;
                            leafWithValue.leafName = valueNode.GetSafeAttribute("Path");
                            leafWithValue.leafValue = valueNode.GetSafeAttribute("Value");

                            // Steps that lack a Path or a Value are skipped, so a block can end up
                            // with no steps.
                            if (!String.IsNullOrEmpty(leafWithValue.leafName)
                                && !String.IsNullOrEmpty(leafWithValue.leafValue))
                            {
                                valueChanger.LeafsWithValue.Add(leafWithValue);
                            }
                        }

                    }

                    result.Add(valueChanger);
                }
            }

            return result;
        }
    }
    

   
    /// <summary>
    /// Fixed identity the framework reads: AE and DA GUIDs, a description and ProgId, and no
    /// waiting for OnStart before commands are sent.
    /// </summary>
    class DemoOpcServerDefinitions : IOpcServerFrameworkDefinitions
    {
        #region IOpcServerFrameworkDefinitions Members
      
        public Guid AeGuid
        {
            get { return new Guid("{E8BBA3A4-16F0-4ac1-9FA2-A30771B2AFFE}"); }
        }

        public Guid DaGuid {
            get { return new Guid("{A49A67C1-9CA2-4503-A220-A07F2A1DAFFE}"); }
        }

        public string Description
        {
            get { return "DemoOpcServer";}
        }
      
        public string ProgId
        {
            get { return "DemoOpcServer"; }
        }

        public bool WaitUntilOnStartReturnedBeforeSendingCommands
        {
            get { return false;}
        }
        #endregion
    }

    public class DemoOpcServer : OpcServerFrameworkBase
    {
        /// <summary>
        /// Separator between node names in item paths, used by every path split and lookup below.
        /// </summary>
        char treeDelimiter = '.';

        const string firstDetectorTypeName = "detectorTypeWithStringCommand";
        const string secondDetectorTypeName = "My second detector Type";

        const string categoryWithAttributesName = "Category with attributes";
        const string categoryWithoutAttributesName = "Category without attributes";

        const string stringAttributeName = "StringAttribute";
        const string intAttributeName = "IntAttribute";

        /// <summary>
        /// Each path that AddLeaf has accepted, in order; it blocks duplicates and is the list
        /// correctAllHierarchies walks.
        /// </summary>
        List<string> leafPaths = new List<string>();

        const string defaultDetectorTypeName = "default detector type";
        /// <summary>
        /// Set by CreateDetectorTypes; AddLeaf and CreateItems fall back to it, so it must exist
        /// before items are created.
        /// </summary>
        IDetectorType defaultDetectorType;

        const string defaultCategoryName = "default category";
        /// <summary>
        /// Set by CreateEventSpace and used by FireEvent when no category is given.
        /// </summary>
        IAeCategory defaultCategory;

        IOpcServerFrameworkDefinitions _Definitions = new DemoOpcServerDefinitions();

        /// <summary>
        /// Filled by CreateItems; OnStart and OnStop iterate it, so items must be created before
        /// the server starts.
        /// </summary>
        List<ValueChanger> valueChangers;

        /// <summary>
        /// Returns rootNode itself when its own name matches, otherwise the first child with that
        /// name found by linear scan, otherwise a new child. Because of the first check, a path
        /// such as "A.A.b" puts leaf b directly under A.
        /// </summary>
        private ICombiNode FindOrCreateNode(string nodeName, ICombiNode rootNode)
        {
            ICombiNode result = null;

            if (rootNode.Name == nodeName)
            {
                result = rootNode;
            }
            else
            {
                for (int i = 0; i < rootNode.NbNodes; i++)
                {
                    if (rootNode.GetNode(i).Name == nodeName)
                    {
                        result = rootNode.GetNode(i);
                        break;
                    }
                }

                if (result == null)
                {
                    result = rootNode.CreateNewNode(nodeName);
                }
            }

            return result;
        }

        /// <summary>
        /// A path that was already added is ignored. A new leaf can give an ancestor a second
        /// child, which changes the level of leaves added earlier, so all levels are recomputed
        /// after every addition.
        /// </summary>
        private void AddLeaf(string leafPath, IDetectorType detectorType = null)
        {
            if (detectorType == null)
            {
                detectorType = defaultDetectorType;
            }

            if (!leafPaths.Contains(leafPath))
            {
                leafPaths.Add(leafPath);
                AddLeafRecursive(leafPath, CombiNode, detectorType);

                correctAllHierarchies();
            }
        }

        /// <summary>
        /// Peels off the text before the first delimiter as a node name and recurses on the rest,
        /// so the final segment becomes the leaf. Example: "Hall.Line1.Sensor" finds or creates
        /// Hall and Line1, then creates leaf Sensor at Plant level for correctHierarchy to adjust.
        /// A path with no delimiter becomes a leaf directly under CombiNode.
        /// </summary>
        private void AddLeafRecursive(string leafPath, ICombiNode node, IDetectorType detectorType)
        {
            string nodeToCreate = "";
            string restLeafPath = "";

            if (leafPath.Contains(treeDelimiter))
            {
                int delimiterPos = leafPath.IndexOf(treeDelimiter);

                nodeToCreate = leafPath.Substring(0, delimiterPos);

                restLeafPath = leafPath.Remove(0, delimiterPos + 1);

                ICombiNode newNode = FindOrCreateNode(nodeToCreate, node);
                AddLeafRecursive(restLeafPath, newNode, detectorType);
            }
            else
            {
                node.CreateNewLeaf(detectorType, leafPath, Hierarchy.Plant);
            }
        }

        private void correctAllHierarchies()
        {
            for (int i = 0; i < leafPaths.Count; i++)
            {
                correctHierarchy(leafPaths[i]);
            }
        }

        /// <summary>
        /// Starting at Plant, walks the leaf's ancestor nodes from nearest to top-level and drops
        /// one level for each that has exactly one child. It stops at the first ancestor with more
        /// children, at one it cannot find, after the top-level node, or on reaching Device.
        /// Example: for "A.B.c", where B holds only c and A holds only B, c ends two levels below
        /// Plant; if B also held a leaf d, c would stay at Plant.
        /// </summary>
        private void correctHierarchy(string leafPath)
        {
            string currentNodePath = leafPath;
            Hierarchy originalHierarchy = Hierarchy.Plant;

            ICombiLeaf currentLeaf = FindLeaf(leafPath);
            if (currentLeaf != null)
            {
                Hierarchy currentHierarchy = originalHierarchy;

                while (currentHierarchy > Hierarchy.Device)
                {
                    int delimPos = currentNodePath.LastIndexOf(treeDelimiter);
                    if (delimPos < 0)
                    {
                        break;
                    }

                    // node is one right to the leaf
                    currentNodePath = currentNodePath.Substring(0, delimPos);
                    
                    // find node
                    ICombiNode currentNode = FindNode(currentNodePath);
                    
                    bool nodeMoreLeaves = true;
                    if (currentNode != null)
                    {
                        // A single child can only be the one just walked up from, so such a node
                        // exists only to hold this branch.
                        nodeMoreLeaves = (currentNode.NbNodes + currentNode.NbLeaves > 1);
                    }

                    if (nodeMoreLeaves)
                    {
                        break;
                    }

                    // Steps one enum value toward Device; the loop guard keeps it from going past
                    // Device.
                    currentHierarchy = currentHierarchy - 1;
                }

                // With no single-child parent the leaf keeps Plant; with two such parents it gets 2.
                currentLeaf.Hierarchy = currentHierarchy;
            }
        }

        /// <summary>
        /// Descends from CombiNode one name per delimiter with GetNode, then asks the last node for
        /// a leaf named by the final segment. If any step yields null, the walk stops and null is
        /// returned.
        /// </summary>
        private ICombiLeaf FindLeaf(string leafPath)
        {
            ICombiLeaf result = null;

            // Get node
            ICombiNode currentNode = CombiNode;
            string currentNodePath = "";
            string currentLeafPath = leafPath;

            while (currentLeafPath.Contains(treeDelimiter) && currentNode != null)
            {
                int delimPos = currentLeafPath.IndexOf(treeDelimiter);
                currentNodePath = currentLeafPath.Substring(0, delimPos);
                currentLeafPath = currentLeafPath.Remove(0, delimPos + 1);

                currentNode = currentNode.GetNode(currentNodePath);
            }

            if (currentNode != null)
            {
                result = currentNode.GetLeaf(currentLeafPath);
            }

            return result;
        }

        /// <summary>
        /// Same descent as FindLeaf, but the final segment is looked up as a child node, so "A.B"
        /// returns node B under A.
        /// </summary>
        private ICombiNode FindNode(string nodePath)
        {
            ICombiNode result = CombiNode;
            string nodeName = "";

            while (nodePath.Contains(treeDelimiter) && result != null)
            {
                int delimPos = nodePath.IndexOf(treeDelimiter);
                nodeName = nodePath.Substring(0, delimPos);
                nodePath = nodePath.Remove(0, delimPos + 1);

                result = result.GetNode(nodeName);
            }

            return (result.GetNode(nodePath));
        }

        /// <summary>
        /// Creates the default detector type with two commands, each taking one parameter, one
        /// numerical and one string; OnCommandReceived tells them apart by command name.
        /// </summary>
        public override void CreateDetectorTypes()
        {
            //craete detector types in the Cmd/Da space
            defaultDetectorType = this.CmdItem.CreateNewDetectorType(defaultDetectorTypeName);

            ICommand setValueCommand = defaultDetectorType.CreateNewCommand(Definitions.CommandNameSetNumericalValue, Resource.SetNumericalValue_DisplayName, Resource.SetNumericalValue_Description);
            setValueCommand.CreateNewParameter(Definitions.ParameterNameNumericalValue, Resource.NumericalValue_DisplayName, Resource.NumericalValue_Description, CommandParameterType.Numerical);

            ICommand setStringValueCommand = defaultDetectorType.CreateNewCommand(Definitions.CommandNameSetStringValue, Resource.SetStringValue_DisplayName, Resource.SetStringValue_Description);
            setStringValueCommand.CreateNewParameter(Definitions.ParameterNameStringValue, Resource.StringValue_DisplayName, Resource.StringValue_Description, CommandParameterType.String);
        }

        /// <summary>
        /// The default category backs FireEvent; the other two are one with a string and an int
        /// attribute and one with none.
        /// </summary>
        public override void CreateEventSpace()
        {
            //create at least one category in the Ae space
            defaultCategory = CreateNewCategory(defaultCategoryName);
            IAeCategory categoryWithAttribute = CreateNewCategory(categoryWithAttributesName);
            categoryWithAttribute.CreateNewAttribute(stringAttributeName, typeof(string));
            categoryWithAttribute.CreateNewAttribute(intAttributeName, typeof(int));

            CreateNewCategory(categoryWithoutAttributesName);
        }

        public override void CreateItems()
        {
            SortedList<string, string> daItems = Helper.LoadDaItems();
            
            foreach (string itemPath in daItems.Keys)
            {
                string detectorTypeStr = daItems[itemPath];

                IDetectorType detectorType = null;

                if (!String.IsNullOrEmpty(detectorTypeStr))
                {
                    detectorType = CmdItem.GetDetectorType(detectorTypeStr);
                }

                // Default Type is used if no DetectorType is defined
                if (detectorType == null)
                {
                    detectorType = defaultDetectorType;
                }

                AddLeaf(itemPath, detectorType);
            }

            // Loaded only after all leaves exist; OnStart starts the sequences later.
            valueChangers = Helper.LoadLeafsWithValues();
        }

        /// <summary>
        /// Runs from ValueChanger's timer for each step. A value that parses as an unsigned number
        /// also raises an event in the default category with that number as the BisState, so "3"
        /// fires state 3 and then writes "3", while "On" is only written.
        /// </summary>
        void valueChanger_ValueChanged(object sender, ValueChangedEventArgs eventArgs)
        {

            ulong uintValue;
            if (UInt64.TryParse(eventArgs.Value, out uintValue))
            {
                FireEvent(eventArgs.LeafPath, (BisState)uintValue);
            }

            WriteStringToDaItem(eventArgs.LeafPath, eventArgs.Value);
        }

        public override IOpcServerFrameworkDefinitions GetDefinitions()
        {
            return _Definitions;
        }

        public override string GetErrorDetectorTypeName()
        {
            return "MyErrorItem";
        }

        /// <summary>
        /// Both checks run independently, and a command with any other name is only logged. The
        /// parameter value is written to the item named by the address's qualified name; the
        /// numeric value is passed as it is and the string value through ToString.
        /// </summary>
        public override void OnCommandReceived(ICombiItem address, ICommandValue command)
        {
            BisLogger.Instance.WriteNormal("Command '{0}' started for the address '{1}'", command.Name, address.QualifiedName);

            //check if the received command is the numerical value command of this demo server
            if (Definitions.CommandNameSetNumericalValue == command.Name)
            {
                BisLogger.Instance.WriteNormal("Parameter 'Numeric Value' = '{0}'", command.GetParameterValue(Definitions.ParameterNameNumericalValue).Value);

                WriteStringToDaItem(address.QualifiedName, command.GetParameterValue(Definitions.ParameterNameNumericalValue).Value);
            }
            //check if the received command is the string value command of this demo server
            if (Definitions.CommandNameSetStringValue == command.Name)
            {
                BisLogger.Instance.WriteNormal("Parameter 'String Value' = '{0}'", command.GetParameterValue(Definitions.ParameterNameStringValue).Value);

                WriteStringToDaItem(address.QualifiedName, command.GetParameterValue(Definitions.ParameterNameStringValue).Value.ToString());
            }
        }

        /// <summary>
        /// A path with no matching leaf raises nothing.
        /// </summary>
        void FireEvent(string leafPath, BisState bisState, IAeCategory aeCategory = null)
        {
            if (aeCategory == null)
            {
                aeCategory = defaultCategory;
            }

            ICombiLeaf leaf = FindLeaf(leafPath);

            if (leaf != null)
            {
                aeCategory.PrepareAeEvent(leaf, bisState).Fire();
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps a repeated OnStart from subscribing twice,
        /// which would double every event and write.
        /// </summary>
        public override void OnStart()
        {
            for (int i = 0; i < valueChangers.Count;i++)
            {
                ValueChanger valueChanger = valueChangers[i];
                valueChanger.ValueChanged -= new ValueChanger.ValueChangedHandler(valueChanger_ValueChanged);
                valueChanger.ValueChanged += new ValueChanger.ValueChangedHandler(valueChanger_ValueChanged);
                valueChanger.Start();
            }
        }

        /// <summary>
        /// Only the timers are halted and each sequence keeps its position, so a later OnStart
        /// resumes where it stopped, or from the first step once a non-looping sequence has
        /// finished.
        /// </summary>
        public override void OnStop()
        {
            for (int i = 0; i < valueChangers.Count; i++)
            {
                ValueChanger valueChanger = valueChangers[i];
                valueChanger.Stop();
            }
        }

        //add if necessary for your server
        public override int Test()
        {
            return 765358;
        }

    }//of class 
}//of namespace

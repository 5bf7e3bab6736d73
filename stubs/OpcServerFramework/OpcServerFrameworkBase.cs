// Stand-in for the OPC DA/AE server framework's base class, which cannot be had here: it holds the
// data-access tree, the command space and the event space that a server builds, and writes item values.
using System.Collections.Generic;
using Bis.Core;
using OpcServerFramework;

namespace OpcServerFrameworkImpl
{
    public abstract class OpcServerFrameworkBase
    {
        private readonly CombiNode combiNode = new CombiNode(null, "");
        private readonly CmdItem cmdItem = new CmdItem();
        private readonly List<IAeCategory> categories = new List<IAeCategory>();

        /// <summary>
        /// The root of the data-access tree; its name is empty.
        /// </summary>
        public ICombiNode CombiNode
        {
            get { return combiNode; }
        }

        public CmdItem CmdItem
        {
            get { return cmdItem; }
        }

        public IList<IAeCategory> Categories
        {
            get { return categories; }
        }

        public IAeCategory CreateNewCategory(string name)
        {
            IAeCategory category = new AeCategory(name);
            categories.Add(category);
            return category;
        }

        /// <returns>the leaf whose qualified name is that dotted path, or null</returns>
        public ICombiLeaf GetDaItem(string path)
        {
            string[] names = path.Split('.');
            ICombiNode node = CombiNode;
            for (int i = 0; i < names.Length - 1 && node != null; i++)
            {
                node = node.GetNode(names[i]);
            }

            return node == null ? null : node.GetLeaf(names[names.Length - 1]);
        }

        public void WriteStringToDaItem(string path, string value)
        {
            CombiLeaf leaf = GetDaItem(path) as CombiLeaf;
            if (leaf == null)
            {
                BisLogger.Instance.WriteNormal("No item '{0}' to write '{1}' to", path, value);
                return;
            }

            leaf.Value = value;
            BisLogger.Instance.WriteNormal("Item '{0}' = '{1}'", path, value);
        }

        #region Called by the framework

        public abstract IOpcServerFrameworkDefinitions GetDefinitions();
        public abstract string GetErrorDetectorTypeName();
        public abstract int Test();
        public abstract void CreateDetectorTypes();
        public abstract void CreateEventSpace();
        public abstract void CreateItems();
        public abstract void OnStart();
        public abstract void OnCommandReceived(ICombiItem address, ICommandValue command);
        public abstract void OnStop();

        #endregion
    }
}

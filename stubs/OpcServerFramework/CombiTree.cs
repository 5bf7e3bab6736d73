// Stand-in for the OPC DA/AE server framework's data-access tree, which cannot be had here.
using System.Collections.Generic;
using Bosch.BIS.CommonRequirementsInterfaces;
using OpcServerFramework;

namespace OpcServerFrameworkImpl
{
    public abstract class CombiItem : ICombiItem
    {
        private readonly CombiNode parent;

        protected CombiItem(CombiNode parent, string name)
        {
            this.parent = parent;
            Name = name;
        }

        #region ICombiItem Members

        public string Name { get; private set; }

        public string QualifiedName
        {
            get
            {
                if (parent == null || parent.QualifiedName.Length == 0)
                {
                    return Name;
                }
                return parent.QualifiedName + "." + Name;
            }
        }

        #endregion
    }

    public class CombiNode : CombiItem, ICombiNode
    {
        private readonly List<CombiNode> nodes = new List<CombiNode>();
        private readonly List<CombiLeaf> leaves = new List<CombiLeaf>();

        public CombiNode(CombiNode parent, string name) : base(parent, name)
        {
        }

        #region ICombiNode Members

        public int NbNodes
        {
            get { return nodes.Count; }
        }

        public int NbLeaves
        {
            get { return leaves.Count; }
        }

        public ICombiNode GetNode(int index)
        {
            return nodes[index];
        }

        public ICombiLeaf GetLeaf(int index)
        {
            return leaves[index];
        }

        public ICombiNode GetNode(string name)
        {
            return nodes.Find(node => node.Name == name);
        }

        public ICombiLeaf GetLeaf(string name)
        {
            return leaves.Find(leaf => leaf.Name == name);
        }

        public ICombiNode CreateNewNode(string name)
        {
            CombiNode node = new CombiNode(this, name);
            nodes.Add(node);
            return node;
        }

        public ICombiLeaf CreateNewLeaf(IDetectorType detectorType, string name, Hierarchy hierarchy)
        {
            CombiLeaf leaf = new CombiLeaf(this, name, detectorType, hierarchy);
            leaves.Add(leaf);
            return leaf;
        }

        #endregion
    }

    public class CombiLeaf : CombiItem, ICombiLeaf
    {
        public CombiLeaf(CombiNode parent, string name, IDetectorType detectorType, Hierarchy hierarchy) : base(parent, name)
        {
            DetectorType = detectorType;
            Hierarchy = hierarchy;
        }

        #region ICombiLeaf Members

        public Hierarchy Hierarchy { get; set; }
        public IDetectorType DetectorType { get; private set; }
        public string Value { get; internal set; }

        #endregion
    }
}

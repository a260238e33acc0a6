// A plain stand-in for Vector CANoe's API (Vector.CANoe.NodeLayer.Configuration), which is not to be had here:
// the node layer with its nodes and system variables; Attach, Detach and ChangeDatabase do what the host does.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Vector.CANalyzer;
using Vector.CANoe.NodeLayer.Configuration.Parameter;
using Vector.COMdbLib;


namespace Vector.CANoe.NodeLayer.Configuration
{
    public interface IConfiguration
    {
        void Initialize(Application oApplication, NodeLayer oNodeLayer);


        void Finalize(Application oApplication, NodeLayer oNodeLayer);
    }


    public class NodeLayer
    {
        #region Constructors and destructors
        public NodeLayer(Application oParentApplication)
        {
            ParentApplication = oParentApplication;
            Nodes = new ReadOnlyNodes(moNodes);
        }
        #endregion


        #region Public methods and operators
        public delegate void NodeAttachedDetachedHandler(NodeLayer oNodeLayer, ReadOnlyNodes oNodes, Node oNode);


        public event NodeAttachedDetachedHandler NodeAttached;


        public event NodeAttachedDetachedHandler NodeDetached;


        public void Attach(Node oNode)
        {
            moNodes.Add(oNode);
            NodeAttached?.Invoke(this, Nodes, oNode);
        }


        public void Detach(Node oNode)
        {
            moNodes.Remove(oNode);
            NodeDetached?.Invoke(this, Nodes, oNode);
        }
        #endregion


        #region Public fields
        public readonly Application ParentApplication;
        public readonly ReadOnlyNodes Nodes;
        public readonly SystemVariableManager SystemVariableManager = new SystemVariableManager();
        #endregion


        #region Private properties and methods
        private readonly List<Node> moNodes = new List<Node>();
        #endregion
    }


    public class ReadOnlyNodes : ReadOnlyCollection<Node>
    {
        public ReadOnlyNodes(IList<Node> oNodes)
        : base(oNodes)
        {
        }
    }


    public class Network
    {
        public Network(NodeLayer oParentNodeLayer)
        {
            ParentNodeLayer = oParentNodeLayer;
        }


        public readonly NodeLayer ParentNodeLayer;
    }


    public class Node
    {
        #region Constructors and destructors
        public Node(Network oParentNetwork, string oDisplayName, INode oDBNode)
        {
            ParentNetwork = oParentNetwork;
            DisplayName = oDisplayName;
            DBNode = oDBNode;
        }
        #endregion


        #region Public methods and operators
        public delegate void DatabaseChangedHandler(Node oNode, INode oDBNode);


        public event DatabaseChangedHandler DatabaseChanged;


        public INode DBNode { get; private set; }


        public string DBNodeName
        {
            get
            {
                return (DBNode == null) ? "" : DBNode.Name;
            }
        }


        public SystemVariableManager SystemVariableManager
        {
            get
            {
                return ParentNetwork.ParentNodeLayer.SystemVariableManager;
            }
        }


        public ParameterGroup AddNewGroup(string oName, Parameter.Parameter oFirstParameter)
        {
            Groups[oName] = new ParameterGroup();
            Groups[oName].Parameters.Add(oFirstParameter);
            return Groups[oName];
        }


        public void ChangeDatabase(INode oDBNode)
        {
            DBNode = oDBNode;
            DatabaseChanged?.Invoke(this, oDBNode);
        }
        #endregion


        #region Public fields
        public object Tag;
        public readonly string DisplayName;
        public readonly Network ParentNetwork;
        public readonly Dictionary<string, ParameterGroup> Groups = new Dictionary<string, ParameterGroup>();
        #endregion
    }


    public class SystemVariableManager
    {
        public class SystemVariableDefinition
        {
            public SystemVariableDefinition(string oName, bool bAllowReadAccess, object oInRangeMin, object oDefault, object oInRangeMax)
            {
                Name = oName;
                AllowReadAccess = bAllowReadAccess;
                InRangeMin = oInRangeMin;
                Default = oDefault;
                InRangeMax = oInRangeMax;
            }


            public readonly string Name;
            public readonly bool AllowReadAccess;
            public readonly object InRangeMin;
            public readonly object Default;
            public readonly object InRangeMax;
        }


        public readonly SortedDictionary<string, SystemVariableDefinition> Variables = new SortedDictionary<string, SystemVariableDefinition>(System.StringComparer.Ordinal);


        public void DefineVariable(SystemVariableDefinition oDefinition)
        {
            Variables[oDefinition.Name] = oDefinition;
        }


        public void UndefineNamespace(string oNamespace)
        {
            foreach (string lName in Variables.Keys.Where(oName => oName.StartsWith(oNamespace + "::")).ToList())
            {
                Variables.Remove(lName);
            }
        }


        // The host defers its updates until a batch stops; here every definition takes effect at once.
        public void StartDefinitionBatch()
        {
        }


        public void StopDefinitionBatch()
        {
        }
    }
}

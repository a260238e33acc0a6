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
        public NodeLayer(Application oParentApplication)
        {
            ParentApplication = oParentApplication;
        }


        public delegate void NodeAttachedDetachedHandler(NodeLayer oNodeLayer, ReadOnlyNodes oNodes, Node oNode);


        public event NodeAttachedDetachedHandler NodeAttached;


        public event NodeAttachedDetachedHandler NodeDetached;


        public void Attach(Node oNode)
        {
            moNodes.Add(oNode);
            NodeAttached?.Invoke(this, new ReadOnlyNodes(moNodes), oNode);
        }


        public void Detach(Node oNode)
        {
            moNodes.Remove(oNode);
            NodeDetached?.Invoke(this, new ReadOnlyNodes(moNodes), oNode);
        }


        public readonly Application ParentApplication;
        public readonly SystemVariableManager SystemVariableManager = new SystemVariableManager();


        private readonly List<Node> moNodes = new List<Node>();
    }


    public class ReadOnlyNodes : ReadOnlyCollection<Node>
    {
        public ReadOnlyNodes(IList<Node> oNodes)
        : base(oNodes)
        {
        }
    }


    public record Network(NodeLayer ParentNodeLayer);


    public class Node
    {
        public Node(Network oParentNetwork, string oDisplayName, INode oDBNode)
        {
            ParentNetwork = oParentNetwork;
            DisplayName = oDisplayName;
            DBNode = oDBNode;
        }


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


        public object Tag;
        public readonly string DisplayName;
        public readonly Network ParentNetwork;
        public readonly Dictionary<string, ParameterGroup> Groups = new Dictionary<string, ParameterGroup>();
    }


    public class SystemVariableManager
    {
        public record SystemVariableDefinition(string Name, bool AllowReadAccess, object InRangeMin, object Default, object InRangeMax);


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

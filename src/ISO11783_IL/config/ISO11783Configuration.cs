/*
 * Attaches an ISO11783Node to each node the node layer attaches, stores it in the node's Tag, and
 * disposes and clears it when the node is detached. Initialize must run before any attach or
 * detach event, because it stores the application the attach handler passes on and subscribes both
 * handlers; Finalize removes the two subscriptions.
 */
using Vector.CANoe.NodeLayer.Configuration;
using Vector.CANalyzer;
using Vector.COMdbLib;


namespace ISO11783_IL.config
{
    public class ISO11783Configuration : IConfiguration
    {
        private Application moApplication;
        private NodeLayer moNodeLayer;


        public void Initialize(Application oApplication, NodeLayer oNodeLayer)
        {
            moApplication = oApplication;
            moNodeLayer = oNodeLayer;
            moNodeLayer.NodeAttached += new NodeLayer.NodeAttachedDetachedHandler(NodeLayer_NodeAttached);
            moNodeLayer.NodeDetached += new NodeLayer.NodeAttachedDetachedHandler(NodeLayer_NodeDetached);
        }

        
        private void NodeLayer_NodeAttached(NodeLayer oNodeLayer, ReadOnlyNodes oNodes, Node oNode)
        {
            oNode.Tag = new ISO11783Node(moApplication, oNode);
        }


        private void NodeLayer_NodeDetached(NodeLayer oNodeLayer, ReadOnlyNodes oNodes, Node oNode)
        {
            ((ISO11783Node) oNode.Tag).Dispose();
            oNode.Tag = null;
        }


        public void Finalize(Application oApplication, NodeLayer oNodeLayer)
        {
            // Delegates built from the same instance method compare equal, so these new instances
            // remove the handlers added in Initialize.
            moNodeLayer.NodeAttached -= new NodeLayer.NodeAttachedDetachedHandler(NodeLayer_NodeAttached);
            moNodeLayer.NodeDetached -= new NodeLayer.NodeAttachedDetachedHandler(NodeLayer_NodeDetached);
        }

    }
}

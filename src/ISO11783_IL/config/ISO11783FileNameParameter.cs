/*
 * A string parameter whose value comes from a string attribute of the node's database node. The
 * initial value and the Default property both read the attribute named at construction. A node
 * without a database node, or a failed lookup, yields an empty string, which ISO11783Node treats
 * as no file configured.
 */
using Vector.CANoe.NodeLayer.Configuration.Parameter;
using Vector.CANoe.NodeLayer.Configuration;
using Vector.COMdbLib;


namespace ISO11783_IL.config
{
    class ISO11783FileNameParameter : StringParameter
    {
        protected ISO11783Node moISO11783Node;
        protected string moAttributeName;


        #region Constructors and destructors
        public ISO11783FileNameParameter(ISO11783Node oISO11783Node, string oParameterName, string oAttributeName)
        : base(oParameterName, false, GetAttributeValue(oISO11783Node.Node, oAttributeName))
        {
            moISO11783Node = oISO11783Node;
            moAttributeName = oAttributeName;
        }
        #endregion


        #region Public methods and operators
        /// <summary>
        /// Read anew on each access, so the default follows later database changes instead of the
        /// value captured in the constructor.
        /// </summary>
        public override string Default
        {
            get
            {
                return GetAttributeValue(moISO11783Node.Node, moAttributeName);
            }
        }
        #endregion


        #region Private methods and operators
        private static string GetAttributeValue(Node oNode, string oAttributeName)
        {
            string lValue = "";

            if (oNode.DBNode != null)
            {
                if (oNode.DBNode.Attributes.GetStringValue(oAttributeName, ref lValue) == AttributeResult.AttributeResult_OK)
                {
                    return lValue;
                }
            }
            
            return "";
        }
        #endregion
    }
}

/*
 * An enum parameter holding an ISO11783 EVersion read from a string attribute of the node's
 * database node. The attribute text is parsed as an enum name or number. A missing database node,
 * a missing attribute, an undefined value or an overflow all give eAUTO. The constructor and
 * RevalidateDatabaseAttribute report bad attribute text to the write window, while the Default
 * getter reads without output.
 */
using System;
using Vector.CANoe.NodeLayer.Configuration.Parameter;
using Vector.COMdbLib;
using Vector.CANalyzer;
using Vector.CANoe.NodeLayer.Configuration;
using ISO11783;


namespace ISO11783_IL.config
{
    class ISO11783VersionParameter : EnumParameter
    {
        protected ISO11783Node moISO11783Node;
        protected string moAttributeName;


        #region Constructors and destructors
        public ISO11783VersionParameter(ISO11783Node oISO11783Node, string oParameterName, string oAttributeName)
        : base(oParameterName, false, EVersion.eIOP_V1, GetAttributeValue(oISO11783Node.Node, oAttributeName, true), EVersion.eAUTO)
        {
            moISO11783Node = oISO11783Node;
            moAttributeName = oAttributeName;
        }
        #endregion


        #region Public methods and operators
        public override System.Enum Default
        {
            get
            {
                return GetAttributeValue(moISO11783Node.Node, moAttributeName, false);
            }
        }


        /// <summary>
        /// Hides the base Value with a typed version, so ISO11783Node can compare it and pass it on
        /// as EVersion.
        /// </summary>
        public EVersion Value
        {
            get
            {
                return (EVersion)base.Value;
            }
        }


        /// <summary>
        /// Discards the parsed result; it only re-reads the attribute so that an invalid value is
        /// reported again after the database changes.
        /// </summary>
        public void RevalidateDatabaseAttribute()
        {
            GetAttributeValue(moISO11783Node.Node, moAttributeName, true);
        }
        #endregion


        #region Private methods and operators
        private static EVersion GetAttributeValue(Node oNode, string oAttributeName, bool bWriteWindowOutput)
        {
            if (oNode.DBNode != null)
            {
                string lValue = "";
                if (oNode.DBNode.Attributes.GetStringValue(oAttributeName, ref lValue) == AttributeResult.AttributeResult_OK)
                {
                    try
                    {
                        // Enum.Parse takes a member name or a number; unknown text throws
                        // ArgumentException and an out-of-range number throws OverflowException,
                        // and both are caught below.
                        EVersion eVersion = (EVersion)(Enum.Parse(typeof(EVersion), lValue));
                        if (Enum.IsDefined(typeof(EVersion), eVersion)) // parsing passes also for wrong values of type int
                        {
                            return eVersion;
                        }
                        // Sends a failed defined-check into the same handler as a parse failure.
                        throw new ArgumentException();
                    }
                    catch (ArgumentException)
                    {
                        if (bWriteWindowOutput) 
                        {
                            oNode.ParentNetwork.ParentNodeLayer.ParentApplication.WriteWindow.Write(IWriteWindow.EDisplayVerboseLevel.eVerbose, IWriteWindow.ESink.eSinkCANalyzerAndLogger, IWriteWindow.ESeverity.eError, "Node '" + oNode.DisplayName + "' Attribute '" + oAttributeName + "': '" + lValue + "' is not a valid version! Assuming value to be " + EVersion.eAUTO);
                        }
                        return EVersion.eAUTO;
                    }
                    catch(OverflowException)
                    {
                        if (bWriteWindowOutput) 
                        {
                            oNode.ParentNetwork.ParentNodeLayer.ParentApplication.WriteWindow.Write(IWriteWindow.EDisplayVerboseLevel.eVerbose, IWriteWindow.ESink.eSinkCANalyzerAndLogger, IWriteWindow.ESeverity.eError, "Node '" + oNode.DisplayName + "' Attribute '" + oAttributeName + "': '" + lValue + "' produced an overflow! Assuming value to be " + EVersion.eAUTO);
                        }
                        return EVersion.eAUTO;
                    }
                }
            }
            // Also reached when the node has no database node or the attribute cannot be read as a
            // string.
            return EVersion.eAUTO;
        }
        #endregion
    }
}

/*
 * Binds one configured node to ISO11783 IOP and PDD description files. It adds file-name and
 * version parameters in IOP and PDD groups and turns the chosen files into system variables in
 * namespaces named after the database node. It also registers the files and a per-node .ini file
 * with the application's used-file and file-synchronization services. The constructor reads the
 * parameters, wires change handlers and forces a first definition; later database and version
 * changes redefine only what changed, and Dispose releases files and namespaces. Fields hold the
 * last-applied paths and versions so each call can detect changes.
 */
using System;
using System.Collections.Generic;
using Vector.CANoe.NodeLayer.Configuration;
using Vector.CANoe.NodeLayer.Configuration.Parameter;
using Vector.CANalyzer;
using Vector.CANoe.NodeLayer.Configuration.Event;
using Vector.COMdbLib;
using ISO11783;
using System.IO;


namespace ISO11783_IL.config
{
    class ISO11783Node : IDisposable
    {
        #region Constructors and destructors
        public ISO11783Node(Application oApplication, Node oNode)
        {
            Application = oApplication;
            Node = oNode;
            // Empty means no .ini file is registered; HandleIniFile compares its target name
            // against this field.
            moIniFilePath = "";
            moDBNodeName = Node.DBNodeName;
            moISO11783IOPFileNameParameter = new ISO11783FileNameParameter(this, "Filename", "ISO11783IOPFilename");
            moISO11783IOPVersionParameter = new ISO11783VersionParameter(this, "Version", "ISO11783IOPVersion");
            moISO11783PDDFileNameParameter = new ISO11783FileNameParameter(this, "Filename", "ISO11783PDDFilename");
            moISO11783PDDVersionParameter = new ISO11783VersionParameter(this, "Version", "ISO11783PDDVersion");
            // These raw parameter values are replaced by the resolved paths when the forced
            // definition at the end of the constructor runs.
            moIOPFilePath = moISO11783IOPFileNameParameter.Value;
            moIOPVersion = moISO11783IOPVersionParameter.Value;
            moPDDFilePath = moISO11783PDDFileNameParameter.Value;
            moPDDVersion = moISO11783PDDVersionParameter.Value;
            // We need to handle the Value Changed event to avoid that a default value is calculated due to a reset of the value
            moISO11783IOPFileNameParameter.ValueChanged += (oParameter, oOldValue, oNewValue) => { }; 
            // A version change redefines only the IOP variables, without forcing; the file name
            // has an empty handler, so a new name alone takes effect on the next version change or
            // database change.
            moISO11783IOPVersionParameter.ValueChanged += (oParameter, oOldValue, oNewValue) => 
            { 
                HandleIOPSystemVariables(false); 
            };
            // We need to handle the Value Changed event to avoid that a default value is calculated due to a reset of the value
            moISO11783PDDFileNameParameter.ValueChanged += (oParameter, oOldValue, oNewValue) => { };
            moISO11783PDDVersionParameter.ValueChanged += (oParameter, oOldValue, oNewValue) => 
            { 
                HandlePDDSystemVariables(false); 
            };

            var loIOPGroup = Node.AddNewGroup("IOP", moISO11783IOPFileNameParameter);
            loIOPGroup.Parameters.Add(moISO11783IOPVersionParameter);

            var loPDDGroup = Node.AddNewGroup("PDD", moISO11783PDDFileNameParameter);
            loPDDGroup.Parameters.Add(moISO11783PDDVersionParameter);
            
            Node.DatabaseChanged += new Node.DatabaseChangedHandler(OnDatabaseChanged);
            // true forces every namespace to be rebuilt even though the last-applied fields
            // already match the parameters.
            HandleAllNodeSystemVariables(true);
            // Must follow the definitions, because the .ini file is registered only if the
            // resolved IOP file exists.
            HandleIniFile(true);
        }


        /// <summary>
        /// Releases what the constructor and later handlers registered: both description files, the
        /// namespace named after the database node, the database handler and the .ini file.
        /// </summary>
        public void Dispose()
        {
            UnregisterIOPorPDDFile(moIOPFilePath);
            UnregisterIOPorPDDFile(moPDDFilePath);
            if (moDBNodeName != "") 
            {
                Node.SystemVariableManager.UndefineNamespace(moDBNodeName);
            }
            Node.DatabaseChanged -= new Node.DatabaseChangedHandler(OnDatabaseChanged);
            HandleIniFile(false);
        }
        #endregion


        #region Private enumerations
        /// <summary>
        /// Values for the ILState system variable, which is defined with UnknownState as its
        /// default; NotInitialized is -1, so the rest count up from 0.
        /// </summary>
        private enum EILState 
        {
            NotInitialized = -1,
            Initialized,
            Claiming,
            Active,
            Stopped,
            Suspended,
            UnknownState
        }
        #endregion


        #region Private methods and operators
        /// <summary>
        /// Empty paths are skipped, so a node without a file configured registers nothing; the file
        /// is synchronized in the direction toward CANoe.
        /// </summary>
        private void RegisterIOPorPDDFile(string oFilePath)
        {
            if (oFilePath != "")
            {
                Application.UsedFiles.Register(oFilePath);
                Application.FileSynchronization.Register(oFilePath, IFileSynchronization.EDirection.eToCANoe, this);
            }
        }


        private void UnregisterIOPorPDDFile(string oFilePath)
        {
            if (oFilePath != "")
            {
                Application.UsedFiles.Unregister(oFilePath);
                Application.FileSynchronization.Unregister(oFilePath, this);
            }
        }


        /// <summary>
        /// Revalidation only re-reports invalid version attributes. If the database node name
        /// changed, the old namespace is removed and everything is forced anew under the new name;
        /// otherwise only changed files or versions are redefined.
        /// </summary>
        private void OnDatabaseChanged(Node oNode, INode oDBNode)
        {
            moISO11783IOPVersionParameter.RevalidateDatabaseAttribute();
            moISO11783PDDVersionParameter.RevalidateDatabaseAttribute();
            if (moDBNodeName != Node.DBNodeName)
            {
                if (moDBNodeName != "")
                {
                    Node.SystemVariableManager.UndefineNamespace(moDBNodeName);
                }
                moDBNodeName = Node.DBNodeName;
                HandleAllNodeSystemVariables(true);
            }
            else 
            {
                HandleAllNodeSystemVariables(false);
            }
            HandleIniFile(true);
        }


        private void HandleAllNodeSystemVariables(bool bForceNewSystemVariables)
        {
            // One definition batch encloses the node variables and both file namespaces.
            Node.SystemVariableManager.StartDefinitionBatch();
            if (Node.DBNode != null)
            {
                Double lValue = 0;
                // The int cast below truncates the attribute toward zero, so 28.9 gives an
                // ILAddress default of 28.
                Node.DBNode.Attributes.GetNumberValue("NmStationAddress", ref lValue);
                // Each name joins the database node name, the loader's separator and a fixed
                // suffix, which ties the variable to the namespace that Dispose and
                // OnDatabaseChanged undefine.
                Node.SystemVariableManager.DefineVariable(
                    new SystemVariableManager.SystemVariableDefinition(
                        Node.DBNodeName + SystemVariable.Loader.SystemVariableNameSeparator + "ILAddress",
                        false, // AllowReadAccess
                        null, // InRangeMin
                        (int) lValue, // Default
                        null)); // InRangeMax

                Node.SystemVariableManager.DefineVariable(
                    new SystemVariableManager.SystemVariableDefinition(
                        Node.DBNodeName + SystemVariable.Loader.SystemVariableNameSeparator + "ILEnable",
                        false, // AllowReadAccess
                        null, // InRangeMin
                        1, // Default
                        null)); // InRangeMax

                Node.SystemVariableManager.DefineVariable(
                    new SystemVariableManager.SystemVariableDefinition(
                        Node.DBNodeName + SystemVariable.Loader.SystemVariableNameSeparator + "ILState",
                        false, // AllowReadAccess
                        null, // InRangeMin
                        EILState.UnknownState, // Default
                        null)); // InRangeMax
            }

            HandleIOPSystemVariables(bForceNewSystemVariables);
            HandlePDDSystemVariables(bForceNewSystemVariables);

            Node.SystemVariableManager.StopDefinitionBatch();
        }

        

        /// <summary>
        /// The IOP namespace suffix is OP; the file name is resolved against the configuration path
        /// before it is compared with the last-applied path.
        /// </summary>
        private void HandleIOPSystemVariables(bool bForceNewSystemVariables)
        {
            if (Node.DBNode != null)
            {
                DefineOrRedefineSystemVariables(
                    ref moIOPFilePath,
                    ref moIOPVersion,
                    HandleAbsoluteRelativePath(moISO11783IOPFileNameParameter.Value),
                    moISO11783IOPVersionParameter.Value,
                    Node.DBNodeName + SystemVariable.Loader.SystemVariableNameSeparator + "OP",
                    SystemVariable.Loader.RetrieveIOPSystemVariableDefinitionList, bForceNewSystemVariables);
            }
        }

        
        private void HandlePDDSystemVariables(bool bForceNewSystemVariables)
        {
            if (Node.DBNode != null)
            {
                DefineOrRedefineSystemVariables(
                    ref moPDDFilePath,
                    ref moPDDVersion,
                    HandleAbsoluteRelativePath(moISO11783PDDFileNameParameter.Value),
                    moISO11783PDDVersionParameter.Value,
                    Node.DBNodeName + SystemVariable.Loader.SystemVariableNameSeparator + "PDD",
                    SystemVariable.Loader.RetrievePDDSystemVariableDefinitionList, bForceNewSystemVariables);
            }
        }
        

        /// <summary>
        /// A relative path such as 'a.iop' is combined with Application.ConfigurationPath; rooted
        /// paths and the empty path come back unchanged.
        /// </summary>
        private string HandleAbsoluteRelativePath(string oPath)
        {
            if ((!Path.IsPathRooted(oPath)) && (oPath != ""))
            {
                return Path.Combine(Application.ConfigurationPath, oPath);
            }
            return oPath;
        }


        private delegate List<SystemVariableManager.SystemVariableDefinition> RetrieveSystemVariableDefinitionList(IWriteWindow oWriteWindow, string oAbsoluteFilePathName, ISO11783.EVersion eVersion, string oSystemVariableNamespacePreFix, string oNodeName);


        /// <summary>
        /// Applies a new file and version through the ref fields. When either differs, or a rebuild
        /// is forced, the old file is released, the new one registered, the namespace cleared and,
        /// if the file exists, refilled from the definitions the retrieve delegate returns. A
        /// missing file is reported as error -1107 and leaves the namespace empty; an empty path
        /// just leaves it cleared.
        /// </summary>
        private void DefineOrRedefineSystemVariables(
            ref string oFilePathMember, ref ISO11783.EVersion oVersionMember, 
            string oNewFilePath, ISO11783.EVersion oNewVersion, string oSystemVariableNamespace, 
            RetrieveSystemVariableDefinitionList oRetrieveSystemVariableDefinitionList, bool bForceNewSystemVariables)
        {
            Node.SystemVariableManager.StartDefinitionBatch();
            if ((oFilePathMember != oNewFilePath) || (oVersionMember != oNewVersion) || (bForceNewSystemVariables))
            {
                UnregisterIOPorPDDFile(oFilePathMember);
                // The fields update before the existence check, so a missing file is not tried
                // again until the path, the version or the force flag changes.
                oFilePathMember = oNewFilePath;
                RegisterIOPorPDDFile(oFilePathMember);
                oVersionMember = oNewVersion;
                Node.SystemVariableManager.UndefineNamespace(oSystemVariableNamespace);
                if (oFilePathMember != "")
                {
                    if (File.Exists(oFilePathMember))
                    {
                        foreach (SystemVariableManager.SystemVariableDefinition loSystemVariableDefinition in oRetrieveSystemVariableDefinitionList(Application.WriteWindow, oFilePathMember, oVersionMember, oSystemVariableNamespace, Node.DisplayName))
                        {
                            Node.SystemVariableManager.DefineVariable(loSystemVariableDefinition);
                        }
                    }
                    else
                    {
                        Application.WriteWindow.Write(IWriteWindow.EDisplayVerboseLevel.eVerbose, IWriteWindow.ESink.eSinkCANalyzerAndLogger, IWriteWindow.ESeverity.eError, "<" + Node.DisplayName + "> Error (-1107) File " + oFilePathMember + " could not be found!");
                    }
                }
            }
            Node.SystemVariableManager.StopDefinitionBatch();
        }


        /// <summary>
        /// With true, registers the database node name plus .ini for synchronization toward
        /// CANalyzer, but only while the resolved IOP file exists, unregistering any earlier .ini
        /// when the name changes. With false, or with no database node, it unregisters the .ini and
        /// clears the field.
        /// </summary>
        private void HandleIniFile(bool bRegisterOrReregister)
        {
            if ((bRegisterOrReregister) && (Node.DBNode != null) && (moIniFilePath != Node.DBNode.Name + ".ini"))
            {
                if (moIniFilePath != "")
                {
                    Application.UsedFiles.Unregister(moIniFilePath);
                    Application.FileSynchronization.Unregister(moIniFilePath, this);
                }
                if ((moIOPFilePath != "") && (File.Exists(moIOPFilePath)))
                {
                    moIniFilePath = Node.DBNode.Name + ".ini";
                    Application.UsedFiles.Register(moIniFilePath);
                    Application.FileSynchronization.Register(moIniFilePath, IFileSynchronization.EDirection.eToCANalyzer, this);
                }
            }
            else if ((!bRegisterOrReregister) || (Node.DBNode == null))
            {
                if (moIniFilePath != "")
                {
                    Application.UsedFiles.Unregister(moIniFilePath);
                    Application.FileSynchronization.Unregister(moIniFilePath, this);
                    moIniFilePath = "";
                }
            }
        }
        #endregion


        #region Public fields
        /// <summary>
        /// Exposed for the parameter classes, which read Node to look up database attributes.
        /// </summary>
        public readonly Application Application;
        public readonly Node Node;
        #endregion


        #region Private properties and methods
        private ISO11783FileNameParameter moISO11783IOPFileNameParameter;
        private ISO11783VersionParameter moISO11783IOPVersionParameter;
        private ISO11783FileNameParameter moISO11783PDDFileNameParameter;
        private ISO11783VersionParameter moISO11783PDDVersionParameter;
        private string moIniFilePath;
        private string moDBNodeName;
        /// <summary>
        /// Last-applied resolved paths and versions; they are compared with the parameters to
        /// decide whether to redefine, and Dispose uses them to unregister.
        /// </summary>
        private string moIOPFilePath;
        private string moPDDFilePath;
        private ISO11783.EVersion moIOPVersion;
        private ISO11783.EVersion moPDDVersion;
        #endregion
    }
}

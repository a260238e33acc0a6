/*
 * xUnit tests that drive ISO11783Configuration through the node layer, the way the example does:
 * each test builds a database node from attribute pairs and attaches it. Some tests then change
 * parameters, change the database node, detach the node or finalize the configuration, and each
 * test checks the defined system variables, the registered files or the write window lines. Pool
 * files are written from hex strings of ISO 11783-6 objects, and PDD files from XML text, into a
 * new temporary configuration folder that Dispose deletes. The loader tests check that objects
 * without a value are stepped over, that value objects define variables, and that a faulty file
 * keeps what was read before the fault.
 */
using System;
using System.IO;
using System.Linq;
using ISO11783;
using ISO11783_IL.config;
using Vector.CANalyzer;
using Vector.CANoe.NodeLayer.Configuration;
using Vector.CANoe.NodeLayer.Configuration.Parameter;
using Vector.COMdbLib;
using Xunit;


namespace ISO11783_IL.Tests
{
    public class ISO11783ConfigurationTests : IDisposable
    {
        #region Pool objects (ISO 11783-6)
        /// <summary>
        /// ID 08 52 = 21000, type 0x15 = 21, value 88 13 00 00 = 5000; seven bytes, all
        /// little-endian.
        /// </summary>
        private const string NumberVariable21000 = "085215" + "88130000";
        /// <summary>
        /// ID 21001, the same type, value 0x2A = 42.
        /// </summary>
        private const string NumberVariable21001 = "095215" + "2A000000";
        /// <summary>
        /// ID 1000, type 1; counts 2 and 1 at bytes 6 and 7, then two 6-byte items and one 2-byte
        /// item, 22 bytes in all, with no value.
        /// </summary>
        private const string DataMaskWithTwoChildrenAndAMacro = "E80301" + "00FFFF" + "0201" + "102700000000" + "112700000000" + "0300";
        /// <summary>
        /// ID 9000, type 9, 38 bytes: default 7 at byte 13, minimum 1 at byte 17, maximum 100 at
        /// byte 21, and a zero count at byte 37.
        /// </summary>
        private const string InputNumber9000Between1And100 = "282309" + "00000000000000000000" + "07000000" + "01000000" + "64000000" + "000000000000000000000000" + "00";
        /// <summary>
        /// ID 22000, type 22, text length 2, then the Latin-1 bytes 48 E4, read as "Hä".
        /// </summary>
        private const string StringVariable22000 = "F05516" + "0200" + "48E4";
        #endregion


        #region Constructors and destructors
        /// <summary>
        /// xUnit makes a new instance for each test, so every test has its own folder, node layer
        /// and initialized configuration.
        /// </summary>
        public ISO11783ConfigurationTests()
        {
            moNodeLayer = new NodeLayer(moApplication);
            moConfiguration.Initialize(moApplication, moNodeLayer);
        }


        public void Dispose()
        {
            Directory.Delete(moApplication.ConfigurationPath, true);
        }
        #endregion


        #region Tests of the configuration
        [Fact]
        public void AttachingANodeAddsTheGroupsAndTheILVariables()
        {
            // pool.iop is never written, so no OP variable appears; NmStationAddress gives
            // ILAddress, and the IOP version without an attribute shows as eAUTO.
            Node loNode = Attach("Sprayer", "NmStationAddress", "38", "ISO11783IOPFilename", "pool.iop", "ISO11783PDDVersion", "eIOP_V1");

            Assert.Equal("Filename=pool.iop Version=eAUTO", Parameters(loNode, "IOP"));
            Assert.Equal("Filename= Version=eIOP_V1", Parameters(loNode, "PDD"));
            Assert.Equal(new[] { "Sprayer::ILAddress = 38", "Sprayer::ILEnable = 1", "Sprayer::ILState = UnknownState" }, Variables());
        }


        [Fact]
        public void AVersionAttributeThatIsNoVersionIsReportedAndTakenAsAuto()
        {
            // Messages name the node by its display name, Implement, not by its database node.
            Node loNode = Attach("Sprayer", "ISO11783IOPVersion", "V7", "ISO11783PDDVersion", "5");

            Assert.Equal(new[]
            {
                "Node 'Implement' Attribute 'ISO11783IOPVersion': 'V7' is not a valid version! Assuming value to be eAUTO",
                "Node 'Implement' Attribute 'ISO11783PDDVersion': '5' is not a valid version! Assuming value to be eAUTO"
            }, moApplication.WriteWindow.Lines);
            Assert.Equal("Filename= Version=eAUTO", Parameters(loNode, "IOP"));
        }


        [Fact]
        public void AFileNameThatDoesNotExistIsReportedAndDefinesNoOPVariable()
        {
            Attach("Sprayer", "ISO11783IOPFilename", "missing.iop");

            Assert.Equal(new[] { "<Implement> Error (-1107) File " + Path.Combine(moApplication.ConfigurationPath, "missing.iop") + " could not be found!" }, moApplication.WriteWindow.Lines);
            Assert.Equal(3, Variables().Length);
        }


        [Fact]
        public void ANewIOPFilenameFollowedByAVersionTakesTheOPVariablesFromTheNewFile()
        {
            WriteFile("first.iop", NumberVariable21000);
            WriteFile("second.iop", NumberVariable21001);
            Node loNode = Attach("Sprayer", "ISO11783IOPFilename", "first.iop");

            ((StringParameter) loNode.Groups["IOP"].Parameters[0]).Value = "second.iop";
            ((EnumParameter) loNode.Groups["IOP"].Parameters[1]).Value = EVersion.eIOP_V1;

            Assert.Equal(new[] { "Sprayer::OP::NumberVariable_21001 = 42" }, Variables().Skip(3));
            Assert.Equal(new[] { Path.Combine(moApplication.ConfigurationPath, "second.iop") }, moApplication.UsedFiles.Files.Where(oFile => oFile.EndsWith(".iop")));
        }


        [Fact]
        public void ANewDatabaseNodeWithAnotherNameMovesTheVariablesToItsNamespace()
        {
            WriteFile("pool.iop", NumberVariable21000);
            Node loNode = Attach("Sprayer", "ISO11783IOPFilename", "pool.iop");

            loNode.ChangeDatabase(NewDatabaseNode("Seeder", "NmStationAddress", "40", "ISO11783IOPFilename", "pool.iop"));

            Assert.Equal(new[] { "Seeder::ILAddress = 40", "Seeder::ILEnable = 1", "Seeder::ILState = UnknownState", "Seeder::OP::NumberVariable_21000 = 5000" }, Variables());
            Assert.Equal(new[] { Path.Combine(moApplication.ConfigurationPath, "pool.iop"), "Seeder.ini" }, moApplication.UsedFiles.Files);
        }


        [Fact]
        public void DetachingANodeLeavesNoVariableAndNoFile()
        {
            WriteFile("pool.iop", NumberVariable21000);
            Node loNode = Attach("Sprayer", "ISO11783IOPFilename", "pool.iop", "ISO11783PDDFilename", "device.xml");

            moNodeLayer.Detach(loNode);

            Assert.Empty(Variables());
            Assert.Empty(moApplication.UsedFiles.Files);
            Assert.Empty(moApplication.FileSynchronization.Files);
        }


        [Fact]
        public void AfterFinalizeAnAttachedNodeGetsNothing()
        {
            // Finalize runs before the attach.
            moConfiguration.Finalize(moApplication, moNodeLayer);

            Node loNode = Attach("Sprayer", "NmStationAddress", "38");

            Assert.Empty(loNode.Groups);
            Assert.Empty(Variables());
        }
        #endregion


        #region Tests of the loader
        [Fact]
        public void APoolGivesAnOPVariableForEachObjectThatCarriesAValue()
        {
            // The data mask comes first, so the later objects are only found if its 22 bytes are
            // measured correctly.
            string lFilePath = WriteFile("pool.iop", DataMaskWithTwoChildrenAndAMacro + NumberVariable21000 + InputNumber9000Between1And100 + StringVariable22000);

            Attach("Sprayer", "ISO11783IOPFilename", lFilePath);

            // Variables are listed in ordinal name order, so InputNumber comes before
            // NumberVariable and StringVariable.
            Assert.Equal(new[] { "Sprayer::OP::InputNumber_9000 = 7 [1, 100]", "Sprayer::OP::NumberVariable_21000 = 5000", "Sprayer::OP::StringVariable_22000 = H\u00e4" }, Variables().Skip(3));
        }


        [Fact]
        public void APDDGivesAVariableForEachObjectOfAnElement()
        {
            // DOR A="9" matches no DPD or DPT and adds nothing; the DPD gives the default 0, and
            // the DPT gives its C, 1500.
            WriteFile("device.xml", "<ISO11783_TaskData><DVC A=\"DVC-1\"><DET A=\"DET-1\" E=\"1\"><DOR A=\"1\"/></DET><DET A=\"DET-2\" E=\"2\"><DOR A=\"2\"/><DOR A=\"9\"/></DET><DPD A=\"1\" B=\"0074\"/><DPT A=\"2\" B=\"0179\" C=\"1500\"/></DVC></ISO11783_TaskData>");

            Attach("Sprayer", "ISO11783PDDFilename", "device.xml");

            Assert.Equal(new[] { "Sprayer::PDD::Element1_DDI0074 = 0", "Sprayer::PDD::Element2_DDI0179 = 1500" }, Variables().Skip(3));
        }


        [Fact]
        public void AFaultInAFileIsReportedAndKeepsWhatWasReadBeforeIt()
        {
            // After the NumberVariable comes an object with ID 10000 and type 0x24 = 36, which the
            // loader does not know.
            WriteFile("unknown.iop", NumberVariable21000 + "102724");
            // Forty hex digits are the first 20 of the InputNumber's 38 bytes, so reading its
            // count at byte 37 runs past the file.
            WriteFile("truncated.iop", NumberVariable21001 + InputNumber9000Between1And100.Substring(0, 40));
            // An unclosed root element makes XDocument.Load throw an XmlException.
            WriteFile("device.xml", "<ISO11783_TaskData>");

            Attach("Sprayer", "ISO11783IOPFilename", "unknown.iop", "ISO11783PDDFilename", "device.xml");
            Attach("Seeder", "ISO11783IOPFilename", "truncated.iop");

            Assert.Equal(new[] { "Seeder::OP::NumberVariable_21001 = 42", "Sprayer::OP::NumberVariable_21000 = 5000" }, Variables().Where(oVariable => oVariable.Contains("::OP::")));
            // Three read errors: the unknown type, the unreadable PDD and the truncated pool, with
            // the unknown type first and the truncated pool third.
            Assert.Equal(3, moApplication.WriteWindow.Lines.Count(oLine => oLine.StartsWith("<Implement> Error (-1108) File " + moApplication.ConfigurationPath)));
            Assert.Contains("unknown.iop could not be read: object type 36 is unknown!", moApplication.WriteWindow.Lines[0]);
            Assert.Contains("truncated.iop could not be read: the file ends inside an object!", moApplication.WriteWindow.Lines[2]);
        }
        #endregion


        #region Private methods and operators
        private Node Attach(string oDatabaseNodeName, params string[] laAttributes)
        {
            // Every node gets the display name Implement and its own Network on the shared node
            // layer.
            var loNode = new Node(new Network(moNodeLayer), "Implement", NewDatabaseNode(oDatabaseNodeName, laAttributes));
            moNodeLayer.Attach(loNode);
            return loNode;
        }


        // The attributes in pairs: name, value
        private static DatabaseNode NewDatabaseNode(string oName, params string[] laAttributes)
        {
            var loDatabaseNode = new DatabaseNode(oName);
            for (int lIndex = 0; lIndex < laAttributes.Length; lIndex += 2)
            {
                loDatabaseNode.Attributes[laAttributes[lIndex]] = laAttributes[lIndex + 1];
            }
            return loDatabaseNode;
        }


        // A pool is given in hexadecimal digits, a PDD as its XML text
        private string WriteFile(string oName, string oContent)
        {
            string lFilePath = Path.Combine(moApplication.ConfigurationPath, oName);
            // Names ending in .iop are decoded from hex with Convert.FromHexString, and any other
            // name is written as UTF-8 text; the full path is returned.
            File.WriteAllBytes(lFilePath, oName.EndsWith(".iop") ? Convert.FromHexString(oContent) : System.Text.Encoding.UTF8.GetBytes(oContent));
            return lFilePath;
        }


        private static string Parameters(Node oNode, string oGroupName)
        {
            // A StringParameter's value is taken first; any other parameter is read as an
            // EnumParameter.
            return string.Join(" ", oNode.Groups[oGroupName].Parameters.Select(oParameter => oParameter.Name + "=" + ((oParameter as StringParameter)?.Value ?? (object) ((EnumParameter) oParameter).Value)));
        }


        // The defined system variables as the example prints them: name = default [min, max]
        private string[] Variables()
        {
            // The same format as the example's listing, so expected lines compare directly.
            return moNodeLayer.SystemVariableManager.Variables.Values.Select(oDefinition => oDefinition.Name + " = " + oDefinition.Default + ((oDefinition.InRangeMin == null) ? "" : " [" + oDefinition.InRangeMin + ", " + oDefinition.InRangeMax + "]")).ToArray();
        }
        #endregion


        #region Private properties and methods
        private readonly Application moApplication = new Application { ConfigurationPath = Directory.CreateTempSubdirectory().FullName };
        private readonly NodeLayer moNodeLayer;
        private readonly ISO11783Configuration moConfiguration = new ISO11783Configuration();
        #endregion
    }
}

// Does CANoe's part for ISO11783Configuration, with the commands that it reads from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using ISO11783_IL.config;
using Vector.CANalyzer;
using Vector.CANoe.NodeLayer.Configuration;
using Vector.CANoe.NodeLayer.Configuration.Parameter;
using Vector.COMdbLib;


namespace Example
{
    static class Program
    {
        static void Main(string[] oArguments)
        {
            // Without an argument the configuration path is the current folder ".".
            var loApplication = new Application { ConfigurationPath = oArguments.FirstOrDefault() ?? "." };
            var loNodeLayer = new NodeLayer(loApplication);
            var loNetwork = new Network(loNodeLayer);
            // Nodes by the name used in the commands; a second attach with a name already here
            // falls through to the usage text.
            var loNodes = new Dictionary<string, Node>();
            var loConfiguration = new ISO11783Configuration();
            // The configuration is initialized before the first command and finalized only once
            // standard input ends.
            loConfiguration.Initialize(loApplication, loNodeLayer);
            string lLine;
            while ((lLine = Console.ReadLine()) != null)
            {
                // Empty entries are dropped, so extra spaces do no harm but no value can contain a
                // space; "set Sprayer IOP.Filename pool.iop" gives four words.
                string[] laWords = lLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if ((laWords.Length >= 3) && (laWords[0] == "attach") && !loNodes.ContainsKey(laWords[1]))
                {
                    // The node's display name is the command's node name, and its database node is
                    // built from the third word on.
                    loNodes[laWords[1]] = new Node(loNetwork, laWords[1], NewDatabaseNode(laWords));
                    loNodeLayer.Attach(loNodes[laWords[1]]);
                }
                else if ((laWords.Length == 4) && (laWords[0] == "set") && loNodes.ContainsKey(laWords[1]) && (laWords[2].Split('.') is [string lGroup, string lName])
                    && (loNodes[laWords[1]].Groups.GetValueOrDefault(lGroup)?.Parameters.Find(oParameter => oParameter.Name == lName) is Parameter loParameter)
                    && ((loParameter is StringParameter) || Enum.TryParse(((EnumParameter) loParameter).Default.GetType(), laWords[3], out object _)))
                {
                    // The condition already checked the value with Enum.TryParse against the type
                    // of the parameter's default, so Enum.Parse here cannot fail.
                    if (loParameter is EnumParameter loEnumParameter)
                    {
                        loEnumParameter.Value = (Enum) Enum.Parse(loEnumParameter.Default.GetType(), laWords[3]);
                    }
                    else
                    {
                        ((StringParameter) loParameter).Value = laWords[3];
                    }
                }
                else if ((laWords.Length >= 3) && (laWords[0] == "database") && loNodes.ContainsKey(laWords[1]))
                {
                    loNodes[laWords[1]].ChangeDatabase(NewDatabaseNode(laWords));
                }
                else if ((laWords.Length == 2) && (laWords[0] == "detach") && loNodes.Remove(laWords[1], out Node loNode))
                {
                    // Remove in the condition already took the node out of the dictionary; an
                    // unknown name prints the usage text instead.
                    loNodeLayer.Detach(loNode);
                }
                else
                {
                    // Reached by unknown commands, wrong word counts, unknown nodes or parameters,
                    // and enum values that do not parse.
                    Console.WriteLine("attach <node> <database node> [Attribute=Value ...]\nset <node> <group>.<parameter> <value>\ndatabase <node> <database node> [Attribute=Value ...]\ndetach <node>");
                    // Only accepted commands list the state below.
                    continue;
                }
                // Each defined variable as name = default, with [min, max] only when a minimum is
                // set.
                foreach (SystemVariableManager.SystemVariableDefinition loDefinition in loNodeLayer.SystemVariableManager.Variables.Values)
                {
                    Console.WriteLine(loDefinition.Name + " = " + loDefinition.Default + ((loDefinition.InRangeMin == null) ? "" : " [" + loDefinition.InRangeMin + ", " + loDefinition.InRangeMax + "]"));
                }
                loApplication.UsedFiles.Files.ForEach(oFile => Console.WriteLine("used file " + oFile));
                loApplication.FileSynchronization.Files.ForEach(oEntry => Console.WriteLine("synchronized file " + oEntry.File + " " + oEntry.Direction));
            }
            loConfiguration.Finalize(loApplication, loNodeLayer);
        }


        // The database node of "attach" and "database": its name, then its attributes as Attribute=Value
        static DatabaseNode NewDatabaseNode(string[] laWords)
        {
            var loDatabaseNode = new DatabaseNode(laWords[2]);
            foreach (string[] laAttribute in laWords.Skip(3).Select(oWord => oWord.Split('=', 2)))
            {
                // Split('=', 2) keeps any later '=' in the value, so "A=B=C" sets A to "B=C"; a
                // word without '=' is both name and value, and a repeated name keeps its last
                // value.
                loDatabaseNode.Attributes[laAttribute[0]] = laAttribute.Last();
            }
            return loDatabaseNode;
        }
    }
}

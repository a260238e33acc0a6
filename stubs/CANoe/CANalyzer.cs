// A plain stand-in for Vector CANoe's API (Vector.CANalyzer), which is not to be had here:
// only the members that the configuration calls and that the example and the tests need to play CANoe's part.
using System;
using System.Collections.Generic;


namespace Vector.CANalyzer
{
    public class Application
    {
        public string ConfigurationPath = "";
        public readonly UsedFiles UsedFiles = new UsedFiles();
        public readonly FileSynchronization FileSynchronization = new FileSynchronization();
        public readonly WriteWindow WriteWindow = new WriteWindow();
    }


    public class UsedFiles
    {
        public readonly List<string> Files = new List<string>();


        public void Register(string oFile)
        {
            Files.Add(oFile);
        }


        public void Unregister(string oFile)
        {
            Files.Remove(oFile);
        }
    }


    public interface IFileSynchronization
    {
        enum EDirection
        {
            eToCANoe,
            eToCANalyzer
        }


        void Register(string oFile, EDirection eDirection, object oOwner);


        void Unregister(string oFile, object oOwner);
    }


    public class FileSynchronization : IFileSynchronization
    {
        public readonly List<(string File, IFileSynchronization.EDirection Direction, object Owner)> Files = new();


        public void Register(string oFile, IFileSynchronization.EDirection eDirection, object oOwner)
        {
            Files.Add((oFile, eDirection, oOwner));
        }


        public void Unregister(string oFile, object oOwner)
        {
            Files.Remove(Files.Find(oEntry => (oEntry.File == oFile) && (oEntry.Owner == oOwner)));
        }
    }


    public interface IWriteWindow
    {
        enum EDisplayVerboseLevel
        {
            eVerbose
        }


        enum ESink
        {
            eSinkCANalyzerAndLogger
        }


        enum ESeverity
        {
            eError
        }


        void Write(EDisplayVerboseLevel eDisplayVerboseLevel, ESink eSink, ESeverity eSeverity, string oText);
    }


    public class WriteWindow : IWriteWindow
    {
        public readonly List<string> Lines = new List<string>();


        public void Write(IWriteWindow.EDisplayVerboseLevel eDisplayVerboseLevel, IWriteWindow.ESink eSink, IWriteWindow.ESeverity eSeverity, string oText)
        {
            Console.WriteLine(oText);
            Lines.Add(oText);
        }
    }
}

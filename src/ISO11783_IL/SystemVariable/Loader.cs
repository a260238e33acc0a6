/*
 * Turns an ISO 11783-6 object pool file, or a device description XML file of DVC, DET, DOR, DPD
 * and DPT elements, into a list of system variable definitions under the caller's prefix. The pool
 * is walked object by object: the type at byte 2 picks a formula that gets the object's length
 * from its count and length fields, and objects that carry a value add a definition named after
 * their type and object ID, with a default and, for some types, a range. The XML reader adds one
 * definition for each DOR of each DET whose A matches a DPD or DPT of the same DVC. A format error
 * is written to the write window, and the definitions gathered before it are still returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Vector.CANalyzer;
using Vector.CANoe.NodeLayer.Configuration;


namespace ISO11783_IL.SystemVariable
{
    static class Loader
    {
        #region Public fields
        /// <summary>
        /// Joins the caller's prefix to each variable name, as in
        /// Sprayer::OP::NumberVariable_21000.
        /// </summary>
        public const string SystemVariableNameSeparator = "::";
        #endregion


        #region Public methods and operators
        /// <summary>
        /// Only InvalidDataException, from an unknown type or an object cut short, is caught; any
        /// other exception, such as one from opening the file, goes to the caller.
        /// </summary>
        public static List<SystemVariableManager.SystemVariableDefinition> RetrieveIOPSystemVariableDefinitionList(IWriteWindow oWriteWindow, string oAbsoluteFilePathName, ISO11783.EVersion eVersion, string oSystemVariableNamespacePreFix, string oNodeName)
        {
            var loDefinitionList = new List<SystemVariableManager.SystemVariableDefinition>();
            try
            {
                byte[] loBytes = File.ReadAllBytes(oAbsoluteFilePathName);
                // Each pass reads one object and advances by its length, so the loop ends exactly
                // at the file's end or by an exception.
                for (int lStart = 0; lStart < loBytes.Length; )
                {
                    // The span runs from the object's start to the file's end, so every offset
                    // below counts from the object's first byte.
                    ReadOnlySpan<byte> loObject = loBytes.AsSpan(lStart);
                    // Bytes 0 and 1 hold the object ID and byte 2 the type, read little-endian:
                    // the test object 08 52 15 88 13 00 00 has ID 0x5208 = 21000 and type 0x15 =
                    // 21, which has the fixed length 7 and the value 0x1388 = 5000.
                    int lType = (int) ReadNumber(loObject, 2, 1);
                    // The object layouts of ISO 11783-6: where the counts stand and how long the items of their lists are
                    int lLength = lType switch
                    {
                        0 => ListsEnd(loObject, 7, 6, 2, 2),
                        1 => ListsEnd(loObject, 6, 6, 2),
                        2 or 3 => ListsEnd(loObject, 8, 6, 2),
                        4 => ListsEnd(loObject, 4, 2, 2),
                        5 => ListsEnd(loObject, 5, 6, 2),
                        6 => ListsEnd(loObject, 11, 6, 2),
                        7 or 14 => ListsEnd(loObject, 12, 2),
                        8 => ListsEnd(loObject, 18 + (int) ReadNumber(loObject, 16, 1), 2),
                        9 => ListsEnd(loObject, 37, 2),
                        10 => ListsEnd(loObject, 12, 2) + 2 * (int) ReadNumber(loObject, 10, 1),
                        11 => ListsEnd(loObject, 16 + (int) ReadNumber(loObject, 14, 2), 2),
                        12 => ListsEnd(loObject, 28, 2),
                        13 => ListsEnd(loObject, 10, 2),
                        15 => ListsEnd(loObject, 14, 2),
                        16 => ListsEnd(loObject, 12, 4, 2),
                        17 => ListsEnd(loObject, 20, 2),
                        18 => ListsEnd(loObject, 23, 2),
                        19 => ListsEnd(loObject, 26, 2),
                        20 => ListsEnd(loObject, 16, 2) + (int) ReadNumber(loObject, 12, 4),
                        21 => 7,
                        22 or 28 => 5 + (int) ReadNumber(loObject, 3, 2),
                        23 or 24 or 25 => ListsEnd(loObject, 7, 2),
                        26 => ListsEnd(loObject, 5 + (int) ReadNumber(loObject, 4, 1), 2),
                        27 => 5,
                        29 or 31 or 32 => ListsEnd(loObject, 5, 6),
                        30 => ListsEnd(loObject, 6, 6),
                        33 => 6,
                        34 => ListsEnd(loObject, 14, 2, 6, 2),
                        35 => ListsEnd(loObject, ListsEnd(loObject, 8, 2), 2),
                        37 => ListsEnd(loObject, 10, 2, 2),
                        _ => throw new InvalidDataException("object type " + lType + " is unknown")
                    };
                    // Catches objects whose computed length runs past the file; a count read
                    // beyond the end already throws the same message from ReadNumber.
                    if (lLength > loObject.Length)
                    {
                        throw new InvalidDataException("the file ends inside an object");
                    }
                    // The objects that carry a value: name, value, min and max
                    (string Name, object Default, object InRangeMin, object InRangeMax) loValue = lType switch
                    {
                        7 => ("InputBoolean", ReadNumber(loObject, 10, 1), null, null),
                        8 => ("InputString", ReadText(loObject, 16, 1), null, null),
                        9 => ("InputNumber", ReadNumber(loObject, 13, 4), ReadNumber(loObject, 17, 4), ReadNumber(loObject, 21, 4)),
                        10 => ("InputList", ReadNumber(loObject, 9, 1), null, null),
                        11 => ("OutputString", ReadText(loObject, 14, 2), null, null),
                        12 => ("OutputNumber", ReadNumber(loObject, 13, 4), null, null),
                        17 => ("Meter", ReadNumber(loObject, 18, 2), ReadNumber(loObject, 12, 2), ReadNumber(loObject, 14, 2)),
                        18 => ("LinearBarGraph", ReadNumber(loObject, 17, 2), ReadNumber(loObject, 11, 2), ReadNumber(loObject, 13, 2)),
                        19 => ("ArchedBarGraph", ReadNumber(loObject, 20, 2), ReadNumber(loObject, 14, 2), ReadNumber(loObject, 16, 2)),
                        21 => ("NumberVariable", ReadNumber(loObject, 3, 4), null, null),
                        22 => ("StringVariable", ReadText(loObject, 3, 2), null, null),
                        27 => ("ObjectPointer", ReadNumber(loObject, 3, 2), null, null),
                        37 => ("OutputList", ReadNumber(loObject, 9, 1), null, null),
                        _ => (null, null, null, null)
                    };
                    // Types without a value, such as data masks, define nothing, but they were
                    // still measured, so the next object starts in the right place.
                    if (loValue.Name != null)
                    {
                        // The name is prefix, separator, type name, '_' and object ID, so an
                        // InputNumber with ID 9000 under Sprayer::OP becomes
                        // Sprayer::OP::InputNumber_9000.
                        loDefinitionList.Add(new SystemVariableManager.SystemVariableDefinition(
                            oSystemVariableNamespacePreFix + SystemVariableNameSeparator + loValue.Name + "_" + ReadNumber(loObject, 0, 2),
                            false, // AllowReadAccess
                            loValue.InRangeMin,
                            loValue.Default,
                            loValue.InRangeMax));
                    }
                    lStart += lLength;
                }
            }
            catch (InvalidDataException oException)
            {
                // The walk stops at the faulty object; everything added before it stays in the
                // list that is returned.
                WriteReadError(oWriteWindow, oAbsoluteFilePathName, oNodeName, oException.Message);
            }
            return loDefinitionList;
        }


        /// <summary>
        /// Only XmlException and FormatException are caught, the latter from a DPT whose C is not
        /// an integer.
        /// </summary>
        public static List<SystemVariableManager.SystemVariableDefinition> RetrievePDDSystemVariableDefinitionList(IWriteWindow oWriteWindow, string oAbsoluteFilePathName, ISO11783.EVersion eVersion, string oSystemVariableNamespacePreFix, string oNodeName)
        {
            var loDefinitionList = new List<SystemVariableManager.SystemVariableDefinition>();
            try
            {
                foreach (XElement loDevice in XDocument.Load(oAbsoluteFilePathName).Root.Elements("DVC"))
                {
                    foreach (XElement loElement in loDevice.Elements("DET"))
                    {
                        foreach (XElement loObjectReference in loElement.Elements("DOR"))
                        {
                            // A DOR's A is looked up only among the children of its own DVC,
                            // taking the first DPD or DPT with the same A; a DOR without one, like
                            // A="9" in the tests, is skipped without an error.
                            XElement loObject = loDevice.Elements().FirstOrDefault(oObject => ((oObject.Name == "DPD") || (oObject.Name == "DPT")) && ((string) oObject.Attribute("A") == (string) loObjectReference.Attribute("A")));
                            if (loObject != null)
                            {
                                // E and B are used as written, so B="0074" gives Element1_DDI0074;
                                // a DPT's default is its C as an int, and a DPD's default is 0.
                                loDefinitionList.Add(new SystemVariableManager.SystemVariableDefinition(
                                    oSystemVariableNamespacePreFix + SystemVariableNameSeparator + "Element" + (string) loElement.Attribute("E") + "_DDI" + (string) loObject.Attribute("B"),
                                    false, // AllowReadAccess
                                    null, // InRangeMin
                                    (loObject.Name == "DPT") ? int.Parse((string) loObject.Attribute("C")) : 0, // Default
                                    null)); // InRangeMax
                            }
                        }
                    }
                }
            }
            catch (Exception oException) when ((oException is XmlException) || (oException is FormatException))
            {
                WriteReadError(oWriteWindow, oAbsoluteFilePathName, oNodeName, oException.Message);
            }
            return loDefinitionList;
        }
        #endregion


        #region Private methods and operators
        /// <summary>
        /// Reads lSize bytes as an unsigned little-endian number, from the last byte down, shifting
        /// left each time: 64 00 00 00 gives 100. With sizes of at most 4 the result stays positive
        /// in a long. Reading past the span throws InvalidDataException, which the caller reports
        /// as a file that ends inside an object.
        /// </summary>
        private static long ReadNumber(ReadOnlySpan<byte> oObject, int lOffset, int lSize)
        {
            if (lOffset + lSize > oObject.Length)
            {
                throw new InvalidDataException("the file ends inside an object");
            }
            long lNumber = 0;
            for (int lIndex = lOffset + lSize - 1; lIndex >= lOffset; lIndex--)
            {
                lNumber = (lNumber << 8) + oObject[lIndex];
            }
            return lNumber;
        }


        // The length of an object whose count bytes stand from lOffset on, their lists following right after the last of them
        private static int ListsEnd(ReadOnlySpan<byte> oObject, int lOffset, params int[] laItemSizes)
        {
            int lLength = lOffset + laItemSizes.Length;
            for (int lIndex = 0; lIndex < laItemSizes.Length; lIndex++)
            {
                lLength += (int) ReadNumber(oObject, lOffset + lIndex, 1) * laItemSizes[lIndex];
            }
            return lLength;
        }


        /// <summary>
        /// A text is its length field followed by that many Latin-1 bytes: length 2, then 48 E4,
        /// gives "Hä". The length formulas of types 8, 11 and 22 include the text, so the earlier
        /// length check keeps this slice inside the object.
        /// </summary>
        private static string ReadText(ReadOnlySpan<byte> oObject, int lLengthOffset, int lLengthSize)
        {
            return Encoding.Latin1.GetString(oObject.Slice(lLengthOffset + lLengthSize, (int) ReadNumber(oObject, lLengthOffset, lLengthSize)));
        }


        /// <summary>
        /// The message carries the node name in angle brackets and the code -1108, which the tests
        /// match.
        /// </summary>
        private static void WriteReadError(IWriteWindow oWriteWindow, string oAbsoluteFilePathName, string oNodeName, string oReason)
        {
            oWriteWindow.Write(IWriteWindow.EDisplayVerboseLevel.eVerbose, IWriteWindow.ESink.eSinkCANalyzerAndLogger, IWriteWindow.ESeverity.eError, "<" + oNodeName + "> Error (-1108) File " + oAbsoluteFilePathName + " could not be read: " + oReason + "!");
        }
        #endregion
    }
}

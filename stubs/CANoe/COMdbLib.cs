// A plain stand-in for Vector CANoe's API (Vector.COMdbLib, the database nodes), which is not to be had here.
using System.Collections.Generic;
using System.Globalization;


namespace Vector.COMdbLib
{
    public enum AttributeResult
    {
        AttributeResult_OK,
        AttributeResult_NotFound,
        AttributeResult_WrongType
    }


    public interface INode
    {
        string Name { get; }


        Attributes Attributes { get; }
    }


    public record DatabaseNode(string Name) : INode
    {
        public Attributes Attributes { get; } = new Attributes();
    }


    public class Attributes : Dictionary<string, string>
    {
        public AttributeResult GetStringValue(string oName, ref string oValue)
        {
            if (!TryGetValue(oName, out string lValue))
            {
                return AttributeResult.AttributeResult_NotFound;
            }
            oValue = lValue;
            return AttributeResult.AttributeResult_OK;
        }


        public AttributeResult GetNumberValue(string oName, ref double oValue)
        {
            if (!TryGetValue(oName, out string lValue))
            {
                return AttributeResult.AttributeResult_NotFound;
            }
            return double.TryParse(lValue, NumberStyles.Float, CultureInfo.InvariantCulture, out oValue) ? AttributeResult.AttributeResult_OK : AttributeResult.AttributeResult_WrongType;
        }
    }
}

// A plain stand-in for Vector CANoe's API (the node's configuration parameters), which is not to be had here.
// Value is what the host set, else Default; every time the host sets it, ValueChanged is raised.
namespace Vector.CANoe.NodeLayer.Configuration.Event
{
    public delegate void ValueChangedHandler(Parameter.Parameter oParameter, object oOldValue, object oNewValue);
}


namespace Vector.CANoe.NodeLayer.Configuration.Parameter
{
    using System.Collections.Generic;
    using Vector.CANoe.NodeLayer.Configuration.Event;


    public abstract class Parameter
    {
        protected Parameter(string oName)
        {
            Name = oName;
        }


        public readonly string Name;
    }


    public class Parameter<T> : Parameter where T : class
    {
        private readonly T moDefault;
        private T moValue;


        public Parameter(string oName, T oDefault)
        : base(oName)
        {
            moDefault = oDefault;
        }


        public event ValueChangedHandler ValueChanged;


        public virtual T Default
        {
            get
            {
                return moDefault;
            }
        }


        public T Value
        {
            get
            {
                return moValue ?? Default;
            }
            set
            {
                T loOldValue = Value;
                moValue = value;
                ValueChanged?.Invoke(this, loOldValue, value);
            }
        }
    }


    public class StringParameter : Parameter<string>
    {
        public StringParameter(string oName, bool bReadOnly, string oDefault)
        : base(oName, oDefault)
        {
        }
    }


    public class EnumParameter : Parameter<System.Enum>
    {
        public EnumParameter(string oName, bool bReadOnly, System.Enum eFirst, System.Enum eDefault, System.Enum eLast)
        : base(oName, eDefault)
        {
        }
    }


    public class ParameterGroup
    {
        public readonly List<Parameter> Parameters = new List<Parameter>();
    }
}

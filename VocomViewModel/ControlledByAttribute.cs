using System;

namespace VocomViewModel
{
    /// <summary>
    /// When a property value changes result some other controlling property to change as well. e.g. a property called Count of class
    /// MyClass changed this will cause the Average() member to change as well. This attribute lets you define the connection
    /// so that applications know there is some connection.
    /// 
    /// [ControlledBy("Count"), ControlledBy("Sum")]
    /// public double Average
    /// {
    ///    get { return sum / count; }
    /// }
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class ControlledByAttribute : System.Attribute
    {
        /// <summary>
        /// controlledBy names the property whose change also changes the attributed one. It must
        /// exist on the class, or building the table throws.
        /// </summary>
        public ControlledByAttribute(string controlledBy)
        {
            ControlledBy = controlledBy;
        }

        public string ControlledBy { get; private set; }
    }
}

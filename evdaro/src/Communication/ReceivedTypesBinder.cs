using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace evdaro.Communication
{
    /// <summary>
    /// Lets the serialization system create only the objects that programs exchange over their
    /// ports: the types of the program and its libraries and, of the framework's own types, plain
    /// values (primitives, enums, strings, dates, times), the drawing types of a frame, and arrays
    /// of these. Any other type stops the deserialization.
    /// </summary>
    public class ReceivedTypesBinder : SerializationBinder
    {
        private static readonly string[] FrameworkTypes = { "System.String", "System.Decimal", "System.DateTime", "System.TimeSpan", "System.Guid", "System.Drawing.Bitmap", "System.Drawing.Point", "System.Windows.Point" };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Assembly.Load(assemblyName).GetType(typeName);
            if (type == null || !IsAccepted(type))
                throw new SerializationException("Type not accepted: " + typeName);
            return type;
        }

        private static bool IsAccepted(Type type)
        {
            if (type.IsArray)
                return IsAccepted(type.GetElementType());
            if (type.IsGenericType && !type.GetGenericArguments().All(IsAccepted))
                return false;
            bool framework = type.Assembly == typeof(object).Assembly || type.Assembly.GlobalAssemblyCache;
            return !framework || type.IsPrimitive || type.IsEnum || FrameworkTypes.Contains(type.FullName);
        }
    }
}

/*
 * Builds a GraphQL selection set from a type's public properties by reflection, recursing into
 * class-typed properties and into the element types of arrays and enumerables. For class A { int
 * Id; B Child } and B { string Name }, Build returns "{ Id Child{ Name } }". _path holds the types
 * on the current recursion path, so a type that refers back to itself is left out instead of
 * recursing forever.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace PRILALIO.SDK.Internal.Util
{
    internal class GraphQLRequestBuilder
    {
        private System.Type _requestClass;
        private readonly HashSet<System.Type> _path = new HashSet<System.Type>();

        public GraphQLRequestBuilder(System.Type requestClass)
        {
            _requestClass = requestClass;
        }

        public string Build()
        {
            StringBuilder requestbuilder = new StringBuilder();
            AppendClassProperties(_requestClass, requestbuilder);
            return requestbuilder.ToString();
        }

        private void AppendClassProperties(System.Type type, StringBuilder builder)
        {
            builder.Append('{');
            // The type is removed again at the end, so only its ancestors are excluded and a
            // sibling property of the same type is still expanded.
            _path.Add(type);

            PropertyInfo[] properties = type.GetProperties();
            foreach (PropertyInfo property in properties)
            {
                System.Type propertyType = ItemTypeOf(property.PropertyType);
                // String is a class in .NET but is a scalar field here, so it is written without a
                // nested selection.
                bool isClass = propertyType.IsClass && propertyType != typeof(string);

                // A class already on the current path would recurse without end, so it is left out.
                if (isClass && _path.Contains(propertyType))
                {
                    continue;
                }

                builder.Append(' ');
                builder.Append(property.Name);

                // Recursive append for if our property is a class
                if (isClass)
                {
                    AppendClassProperties(propertyType, builder);
                }
            }

            _path.Remove(type);
            builder.Append(" }");
        }

        /// <summary>
        /// Returns the element type for arrays and IEnumerable&lt;T&gt; types, otherwise the type
        /// itself.
        /// </summary>
        private static System.Type ItemTypeOf(System.Type type)
        {
            if (type.IsArray)
                return type.GetElementType();
            // String implements IEnumerable<char>, so without this check it would come out as
            // char.
            if (type == typeof(string))
                return type;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                return type.GetGenericArguments()[0];
            foreach (System.Type iface in type.GetInterfaces())
            {
                if (iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    return iface.GetGenericArguments()[0];
            }
            return type;
        }
    }
}

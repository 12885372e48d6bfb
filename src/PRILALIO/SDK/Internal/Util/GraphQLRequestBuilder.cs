using System.Reflection;
using System.Text;

namespace PRILALIO.SDK.Internal.Util
{
    internal class GraphQLRequestBuilder
    {
        private System.Type _requestClass;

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
            // Produces a selection set, e.g. a class with Id and a Player property having Name
            // gives "{ Id Player{ Name } }".
            builder.Append('{');

            // Only public instance properties are included, in the order reflection reports them.
            PropertyInfo[] properties = type.GetProperties();
            foreach (PropertyInfo property in properties)
            {
                builder.Append(' ');
                builder.Append(property.Name);

                // Recursive append for if our property is a class
                if (property.PropertyType.IsClass && property.PropertyType != typeof(string))
                {
                    // A class that contains its own type recurses without end.
                    AppendClassProperties(property.PropertyType, builder);
                }
            }

            builder.Append(" }");
        }
    }
}

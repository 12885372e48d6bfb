// Part of the Ceras replacement: fills the child-formatter fields that the generated formatters declare but never assign.
using System;
using System.Reflection;
using Ceras.Resolvers;

namespace Ceras.Formatters.AotGenerator
{
    /// <summary>
    /// Every instance field of a formatter (its own class and its bases) typed IFormatter&lt;X&gt;
    /// that is still null gets the resolver's formatter for X. Fields already set are kept.
    /// </summary>
    internal static class FormatterInjector
    {
        public static void Inject(IFormatter formatter, FormatterResolver resolver)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = formatter.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    Type fieldType = field.FieldType;
                    if (!fieldType.IsGenericType || fieldType.GetGenericTypeDefinition() != typeof(IFormatter<>))
                        continue;
                    if (field.GetValue(formatter) != null)
                        continue;
                    field.SetValue(formatter, resolver.GetFormatter(fieldType.GetGenericArguments()[0]));
                }
            }
        }
    }
}

// Replacement for Ceras's SerializerConfig: the per-type custom formatters the generated registry sets.
using System;
using System.Collections.Generic;
using Ceras.Formatters;

namespace Ceras
{
    /// <summary>
    /// Holds the formatter chosen for each type. GeneratedFormatters.UseFormatters fills it; a
    /// CerasSerializer built from it uses these formatters before its own built-in ones.
    /// </summary>
    public class SerializerConfig
    {
        readonly Dictionary<Type, ITypeConfig> _typeConfigs = new Dictionary<Type, ITypeConfig>();

        public TypeConfig<T> ConfigType<T>()
        {
            if (!_typeConfigs.TryGetValue(typeof(T), out ITypeConfig config))
            {
                config = new TypeConfig<T>();
                _typeConfigs.Add(typeof(T), config);
            }
            return (TypeConfig<T>)config;
        }

        /// <summary>
        /// The custom formatter set for a type, or null.
        /// </summary>
        internal IFormatter GetCustomFormatter(Type type)
        {
            return _typeConfigs.TryGetValue(type, out ITypeConfig config) ? config.Formatter : null;
        }
    }

    internal interface ITypeConfig
    {
        IFormatter Formatter { get; }
    }

    /// <summary>
    /// The settings of one type: the formatter that writes and reads it.
    /// </summary>
    public class TypeConfig<T> : ITypeConfig
    {
        public IFormatter<T> CustomFormatter { get; set; }

        IFormatter ITypeConfig.Formatter
        {
            get { return CustomFormatter; }
        }
    }
}

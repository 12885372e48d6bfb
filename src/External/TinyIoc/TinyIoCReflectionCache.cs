/*
 * Caches two reflection lookups for the container, each in a static SafeDictionary filled on first
 * request and reused afterward. One maps a type to the constructors it may use, ordered by
 * parameter count. The other maps a pair of type names to a closed generic type built from an open
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace External.TinyIoc
{
	[AttributeUsage (AttributeTargets.Constructor, Inherited = false, AllowMultiple = false)]
	public sealed class TinyIoCConstructorAttribute : Attribute
	{
		public TinyIoCConstructorAttribute ()	{}
	}
	public static class TinyIoCReflectionCache
	{
		private static readonly SafeDictionary<
			Type, 
				ConstructorInfo[]> _UsableConstructors = new SafeDictionary<Type, ConstructorInfo[]> ();
		private static readonly SafeDictionary<string, Type> _GenericTypes = new SafeDictionary<string, Type>();

		public static IEnumerable<ConstructorInfo> GetUsableConstructors(
			Type type)
		{
			if (!_UsableConstructors.TryGetValue (type, out var value)) {
				// Private and protected-only (IsFamily) constructors are dropped, so public,
				// internal and protected-internal ones remain.
				var list = type.GetConstructors (
						BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
					).Where (
						x => !x.IsPrivate
					).Where (
						x => !x.IsFamily
					).ToList ();

				var list2 = list.Where (
						x => x.GetCustomAttributes (typeof(TinyIoCConstructorAttribute), false).Any ()
					).ToList ();

				// If any remaining constructor carries TinyIoCConstructorAttribute, only the
				// marked ones are kept; otherwise all remaining constructors are.
				if (list2.Any ())
					list = list2;
				
				// Sorted by parameter count, most first: constructors taking (a, b), () and (a)
				// come out as (a, b), (a), ().
				value = (
					from ctor in list
					orderby ctor.GetParameters ().Length descending
					select ctor).ToArray ();
				_UsableConstructors [type] = value;
			}

			return value;
		}

		internal static Type GetGenericImplementationType (
			Type typeToConstruct, 
			Type requestedType)
		{
			var key = typeToConstruct.FullName + ":" + requestedType.FullName;
			if (!_GenericTypes.TryGetValue (key, out var result)) {
				Type[] genericArguments = null;
				// A requested type that is not generic, or has no generic arguments, throws, and
				// nothing is cached for that key.
				if (requestedType == null || 
					!ReverseTypeExtender.IsGenericType (requestedType) || 
					!(
						genericArguments = requestedType.GetGenericArguments ()
					).Any ()) {
					throw new TinyIoCResolutionException (typeToConstruct);
				}

				// Closes the open type over the requested type's arguments: List<> with
				// IEnumerable<int> requested gives List<int>.
				result = typeToConstruct.MakeGenericType (genericArguments);
				_GenericTypes [key] = result;
			}
			return result;
		}
	}
}

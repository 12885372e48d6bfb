// Replacement for TinyIoC's TinyIoCContainer: registrations by instance, factory or type, singletons, and resolution with constructor injection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace External.TinyIoc
{
    /// <summary>
    /// Unlike TinyIoC's container, this one is not IDisposable, so singletons it built are never
    /// disposed along with it.
    /// </summary>
    public sealed class TinyIoCContainer
    {
        // How this container treats a second registration of a type and a request for an unregistered one.
        private readonly DuplicateImplementationActions duplicateAction = DuplicateImplementationActions.RegisterSingle;
        private readonly UnregisteredResolutionActions unregisteredAction = UnregisteredResolutionActions.AttemptResolve;

        private readonly SafeDictionary<Type, Registration> registrations = new SafeDictionary<Type, Registration>();

        // Types being built on this thread, to report a dependency cycle instead of recursing forever.
        [ThreadStatic]
        private static HashSet<Type> typesInConstruction;

        /// <summary>
        /// Resolving returns this same instance.
        /// </summary>
        public RegisterOptions Register<RegisterType>(RegisterType instance)
        {
            return AddRegistration(typeof(RegisterType), new Registration(container => instance, true));
        }

        /// <summary>
        /// The factory runs on every resolve, unless the registration is made a singleton.
        /// </summary>
        public RegisterOptions Register<RegisterType>(Func<TinyIoCContainer, NamedParameterOverloads, RegisterType> factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            return AddRegistration(typeof(RegisterType), new Registration(container => factory(container, new NamedParameterOverloads()), false));
        }

        /// <summary>
        /// A new implementation is built by constructor injection on every resolve, unless the
        /// registration is made a singleton.
        /// </summary>
        public RegisterOptions Register<RegisterType, RegisterImplementation>()
            where RegisterImplementation : RegisterType
        {
            Type implementation = typeof(RegisterImplementation);
            if (implementation.IsAbstract || implementation.IsInterface)
            {
                throw new InvalidOperationException("Cannot register " + typeof(RegisterType).FullName + " to the abstract type " + implementation.FullName);
            }

            // Each resolve builds a new instance here, whereas TinyIoC registers a class
            // implementation as a singleton by default and needs AsMultiInstance to build a new
            // one each time.
            return AddRegistration(typeof(RegisterType), new Registration(container => container.ConstructType(implementation), false));
        }

        public RegisterType Resolve<RegisterType>()
        {
            return (RegisterType)ResolveInternal(typeof(RegisterType));
        }

        private RegisterOptions AddRegistration(Type registerType, Registration registration)
        {
            if (duplicateAction == DuplicateImplementationActions.Fail && registrations.TryGetValue(registerType, out Registration _))
            {
                throw new InvalidOperationException("Type already registered: " + registerType.FullName);
            }

            registrations[registerType] = registration;
            return new RegisterOptions(registration);
        }

        private object ResolveInternal(Type type)
        {
            if (registrations.TryGetValue(type, out Registration registration))
            {
                try
                {
                    return registration.GetObject(this);
                }
                catch (TinyIoCResolutionException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new TinyIoCResolutionException(type, ex);
                }
            }

            if (unregisteredAction == UnregisteredResolutionActions.Fail || !IsConstructible(type))
            {
                throw new TinyIoCResolutionException(type);
            }

            if (unregisteredAction == UnregisteredResolutionActions.GenericsOnly && !type.IsGenericType)
            {
                throw new TinyIoCResolutionException(type);
            }

            return ConstructType(type);
        }

        private bool CanResolve(Type type, HashSet<Type> visiting)
        {
            if (registrations.TryGetValue(type, out Registration _))
            {
                return true;
            }

            if (unregisteredAction == UnregisteredResolutionActions.Fail || !IsConstructible(type) || !visiting.Add(type))
            {
                return false;
            }

            try
            {
                foreach (ConstructorInfo ctor in TinyIoCReflectionCache.GetUsableConstructors(type))
                {
                    if (CanUseConstructor(ctor, visiting))
                    {
                        return true;
                    }
                }

                return false;
            }
            finally
            {
                visiting.Remove(type);
            }
        }

        private bool CanUseConstructor(ConstructorInfo ctor, HashSet<Type> visiting)
        {
            foreach (ParameterInfo parameter in ctor.GetParameters())
            {
                if (!parameter.HasDefaultValue && !CanResolve(parameter.ParameterType, visiting))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool IsConstructible(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type);
        }

        // Builds the type with its greediest constructor whose parameters can all be resolved.
        private object ConstructType(Type type)
        {
            if (typesInConstruction == null)
            {
                typesInConstruction = new HashSet<Type>();
            }

            if (!typesInConstruction.Add(type))
            {
                throw new TinyIoCResolutionException(type, new InvalidOperationException("Dependency cycle while building " + type.FullName));
            }

            try
            {
                foreach (ConstructorInfo ctor in TinyIoCReflectionCache.GetUsableConstructors(type))
                {
                    if (!CanUseConstructor(ctor, new HashSet<Type>(typesInConstruction)))
                    {
                        continue;
                    }

                    ParameterInfo[] parameters = ctor.GetParameters();
                    object[] args = new object[parameters.Length];
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        ParameterInfo parameter = parameters[i];
                        if (parameter.HasDefaultValue && !CanResolve(parameter.ParameterType, new HashSet<Type>(typesInConstruction)))
                        {
                            args[i] = parameter.DefaultValue;
                        }
                        else
                        {
                            args[i] = ResolveInternal(parameter.ParameterType);
                        }
                    }

                    try
                    {
                        return ctor.Invoke(args);
                    }
                    catch (TargetInvocationException ex)
                    {
                        throw new TinyIoCResolutionException(type, ex.InnerException ?? ex);
                    }
                }

                throw new TinyIoCResolutionException(type);
            }
            finally
            {
                typesInConstruction.Remove(type);
            }
        }

        internal sealed class Registration
        {
            private readonly Func<TinyIoCContainer, object> create;
            private readonly object padlock = new object();
            private volatile bool isSingleton;
            private bool hasInstance;
            private object instance;

            public Registration(Func<TinyIoCContainer, object> create, bool isSingleton)
            {
                this.create = create;
                this.isSingleton = isSingleton;
            }

            public void MakeSingleton()
            {
                isSingleton = true;
            }

            public object GetObject(TinyIoCContainer container)
            {
                if (!isSingleton)
                {
                    return create(container);
                }

                lock (padlock)
                {
                    if (!hasInstance)
                    {
                        instance = create(container);
                        hasInstance = true;
                    }

                    return instance;
                }
            }
        }

        public sealed class RegisterOptions
        {
            private readonly Registration registration;

            internal RegisterOptions(Registration registration)
            {
                this.registration = registration;
            }

            /// <summary>
            /// The first resolve builds the object; every later resolve returns that same object.
            /// </summary>
            public RegisterOptions AsSingleton()
            {
                // Works for factory registrations too, whereas TinyIoC throws when asked to make a
                // delegate-factory registration a singleton.
                registration.MakeSingleton();
                return this;
            }
        }
    }
}

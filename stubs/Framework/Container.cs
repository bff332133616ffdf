// Stand-in for the maker's dependency container: registrations by service type, argument types
// and name; a registration made again replaces the earlier one.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Mobile.ContainerModel
{
    public enum ReuseScope
    {
        None,
        Hierarchy
    }

    public interface IRegistration
    {
        IRegistration ReusedWithin(ReuseScope scope);
    }

    public sealed class Container
    {
        private readonly Dictionary<Tuple<Type, string>, Registration> registrations = new Dictionary<Tuple<Type, string>, Registration>();

        public IRegistration Register<TService>(Func<Container, TService> factory) { return Add(null, factory); }

        public IRegistration Register<TService>(string name, Func<Container, TService> factory) { return Add(name, factory); }

        public IRegistration Register<TService, TArg>(Func<Container, TArg, TService> factory) { return Add(null, factory); }

        public IRegistration Register<TService, TArg>(string name, Func<Container, TArg, TService> factory) { return Add(name, factory); }

        public IRegistration Register<TService, TArg1, TArg2>(Func<Container, TArg1, TArg2, TService> factory) { return Add(null, factory); }

        public IRegistration Register<TService, TArg1, TArg2>(string name, Func<Container, TArg1, TArg2, TService> factory) { return Add(name, factory); }

        public IRegistration Register<TService, TArg1, TArg2, TArg3>(Func<Container, TArg1, TArg2, TArg3, TService> factory) { return Add(null, factory); }

        public IRegistration Register<TService, TArg1, TArg2, TArg3>(string name, Func<Container, TArg1, TArg2, TArg3, TService> factory) { return Add(name, factory); }

        public TService Resolve<TService>() { return ResolveNamed<TService>(null); }

        public TService Resolve<TService, TArg>(TArg arg) { return ResolveNamed<TService, TArg>(null, arg); }

        public TService Resolve<TService, TArg1, TArg2>(TArg1 arg1, TArg2 arg2) { return ResolveNamed<TService, TArg1, TArg2>(null, arg1, arg2); }

        public TService Resolve<TService, TArg1, TArg2, TArg3>(TArg1 arg1, TArg2 arg2, TArg3 arg3) { return ResolveNamed<TService, TArg1, TArg2, TArg3>(null, arg1, arg2, arg3); }

        public TService ResolveNamed<TService>(string name) { return Find<Func<Container, TService>>(name, true).Get(() => Factory<Func<Container, TService>>(name)(this)); }

        public TService ResolveNamed<TService, TArg>(string name, TArg arg) { return Find<Func<Container, TArg, TService>>(name, true).Get(() => Factory<Func<Container, TArg, TService>>(name)(this, arg)); }

        public TService ResolveNamed<TService, TArg1, TArg2>(string name, TArg1 arg1, TArg2 arg2) { return Find<Func<Container, TArg1, TArg2, TService>>(name, true).Get(() => Factory<Func<Container, TArg1, TArg2, TService>>(name)(this, arg1, arg2)); }

        public TService ResolveNamed<TService, TArg1, TArg2, TArg3>(string name, TArg1 arg1, TArg2 arg2, TArg3 arg3)
        {
            return Find<Func<Container, TArg1, TArg2, TArg3, TService>>(name, true).Get(() => Factory<Func<Container, TArg1, TArg2, TArg3, TService>>(name)(this, arg1, arg2, arg3));
        }

        /// <summary>Null when nothing is registered under that name and those argument types.</summary>
        public TService TryResolveNamed<TService, TArg1, TArg2, TArg3>(string name, TArg1 arg1, TArg2 arg2, TArg3 arg3)
        {
            var registration = Find<Func<Container, TArg1, TArg2, TArg3, TService>>(name, false);
            return registration == null ? default(TService) : registration.Get(() => Factory<Func<Container, TArg1, TArg2, TArg3, TService>>(name)(this, arg1, arg2, arg3));
        }

        private IRegistration Add(string name, Delegate factory)
        {
            var registration = new Registration { Factory = factory };
            lock (registrations)
            {
                registrations[Tuple.Create(factory.GetType(), name)] = registration;
            }

            return registration;
        }

        private Registration Find<TFactory>(string name, bool required)
        {
            Registration registration;
            lock (registrations)
            {
                registrations.TryGetValue(Tuple.Create(typeof(TFactory), name), out registration);
            }

            if (registration == null && required)
            {
                throw new InvalidOperationException("Nothing is registered as " + typeof(TFactory) + (name == null ? string.Empty : " named " + name));
            }

            return registration;
        }

        private TFactory Factory<TFactory>(string name)
        {
            return (TFactory)(object)Find<TFactory>(name, true).Factory;
        }

        private sealed class Registration : IRegistration
        {
            private object instance;
            private bool created;

            public Delegate Factory { get; set; }

            public ReuseScope Scope { get; private set; }

            public IRegistration ReusedWithin(ReuseScope scope)
            {
                Scope = scope;
                return this;
            }

            /// <summary>Within the hierarchy scope, one instance is kept.</summary>
            public T Get<T>(Func<T> create)
            {
                if (Scope == ReuseScope.None)
                {
                    return create();
                }

                lock (this)
                {
                    if (!created)
                    {
                        instance = create();
                        created = true;
                    }

                    return (T)instance;
                }
            }
        }
    }
}

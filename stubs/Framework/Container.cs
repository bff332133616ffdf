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

        public TService ResolveNamed<TService>(string name) { return Get<Func<Container, TService>, TService>(name, true, factory => factory(this)); }

        public TService ResolveNamed<TService, TArg>(string name, TArg arg) { return Get<Func<Container, TArg, TService>, TService>(name, true, factory => factory(this, arg)); }

        public TService ResolveNamed<TService, TArg1, TArg2>(string name, TArg1 arg1, TArg2 arg2) { return Get<Func<Container, TArg1, TArg2, TService>, TService>(name, true, factory => factory(this, arg1, arg2)); }

        public TService ResolveNamed<TService, TArg1, TArg2, TArg3>(string name, TArg1 arg1, TArg2 arg2, TArg3 arg3)
        {
            return Get<Func<Container, TArg1, TArg2, TArg3, TService>, TService>(name, true, factory => factory(this, arg1, arg2, arg3));
        }

        /// <summary>Null when nothing is registered under that name and those argument types.</summary>
        public TService TryResolveNamed<TService, TArg1, TArg2, TArg3>(string name, TArg1 arg1, TArg2 arg2, TArg3 arg3)
        {
            return Get<Func<Container, TArg1, TArg2, TArg3, TService>, TService>(name, false, factory => factory(this, arg1, arg2, arg3));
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

        /// <summary>The service made by the factory registered under the name; default when none is and it is not required.</summary>
        private TService Get<TFactory, TService>(string name, bool required, Func<TFactory, TService> invoke)
        {
            Registration registration;
            lock (registrations)
            {
                registrations.TryGetValue(Tuple.Create(typeof(TFactory), name), out registration);
            }

            if (registration == null)
            {
                if (required)
                {
                    throw new InvalidOperationException("Nothing is registered as " + typeof(TFactory) + (name == null ? string.Empty : " named " + name));
                }

                return default(TService);
            }

            return registration.Get(() => invoke((TFactory)(object)registration.Factory));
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

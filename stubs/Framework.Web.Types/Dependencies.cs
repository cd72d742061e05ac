// Stand-in for the host web framework's object factory (Framework.Dependencies), which can't be had.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Framework.Dependencies
{
    public enum FactoryTargetLifetime
    {
        PerResolve,
        Singleton
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FactoryProductionTargetAttribute : Attribute
    {
        public FactoryProductionTargetAttribute(Type interfaceType)
        {
            InterfaceType = interfaceType;
        }

        public Type InterfaceType { get; }

        public FactoryTargetLifetime Lifetime { get; set; }
    }

    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class FactoryInterfaceAttribute : Attribute
    {
        public bool AllowMultipleTargets { get; set; }
    }

    /// <summary>
    /// Creates the class marked [FactoryProductionTarget(typeof(T))] for an interface T.
    /// </summary>
    public static class ObjectFactory
    {
        private static readonly ConcurrentDictionary<Type, object> Singletons = new ConcurrentDictionary<Type, object>();
        private static readonly Lazy<Dictionary<Type, Type>> Targets = new Lazy<Dictionary<Type, Type>>(FindTargets, true);

        public static T Resolve<T>()
        {
            if (!Targets.Value.TryGetValue(typeof(T), out var target))
            {
                throw new InvalidOperationException($"No factory production target is registered for {typeof(T).FullName}.");
            }

            var attribute = target.GetCustomAttribute<FactoryProductionTargetAttribute>();
            if (attribute.Lifetime == FactoryTargetLifetime.Singleton)
            {
                return (T)Singletons.GetOrAdd(target, Activator.CreateInstance);
            }

            return (T)Activator.CreateInstance(target);
        }

        private static Dictionary<Type, Type> FindTargets()
        {
            LoadApplicationAssemblies();
            var targets = new Dictionary<Type, Type>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                foreach (var type in GetTypes(assembly))
                {
                    foreach (var attribute in type.GetCustomAttributes<FactoryProductionTargetAttribute>(false))
                    {
                        targets[attribute.InterfaceType] = type;
                    }
                }
            }

            return targets;
        }

        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Loads the assemblies of the application's folder (the bin folder under ASP.NET).
        /// </summary>
        private static void LoadApplicationAssemblies()
        {
            var domain = AppDomain.CurrentDomain;
            var folders = string.IsNullOrEmpty(domain.RelativeSearchPath)
                ? new[] { domain.BaseDirectory }
                : domain.RelativeSearchPath.Split(';').Select(p => Path.Combine(domain.BaseDirectory, p));
            foreach (var file in folders.Where(Directory.Exists).SelectMany(f => Directory.GetFiles(f, "*.dll").Concat(Directory.GetFiles(f, "*.exe"))))
            {
                try
                {
                    Assembly.Load(AssemblyName.GetAssemblyName(file));
                }
                catch (BadImageFormatException)
                {
                    // Not a .NET assembly.
                }
                catch (FileLoadException)
                {
                }
            }
        }
    }
}

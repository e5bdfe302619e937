/*
 * Resolves through Unity the implementation of a generic interface closed over the runtime type of
 * a SystemSettings instance, and passes that instance to any constructor parameter typed as the
 * settings type or one of its settings base types. When the settings list extenders and the result
 * implements IExtendable, each extender type is loaded and resolved with the fetcher also
 * available for injection, and the resulting array is assigned to the fetcher.
 */
namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Galsarix.Ics.ServiceContracts;

    using Unity;
    using Unity.Resolution;

    public static class ImplementationResolver
    {
        public static object GetImplementation(SystemSettings settings, Type impType, IUnityContainer unityContainer, out Type impInterface, params ResolverOverride[] resolverOverrides)
        {
            Type systemSettingType = settings.GetType();
            impInterface = impType.MakeGenericType(systemSettingType);
            List<ResolverOverride> overrides = new List<ResolverOverride>(resolverOverrides);
            Type systemSettingBaseType = systemSettingType;
            // Example: for settings of a class derived directly from SystemSettings, two overrides
            // are added, one for each of the two types; the loop stops when it reaches object.
            while (systemSettingBaseType != null && (systemSettingBaseType.IsSubclassOf(typeof(SystemSettings)) || systemSettingBaseType == typeof(SystemSettings)))
            {
                overrides.Add(new DependencyOverride(systemSettingBaseType, settings));
                systemSettingBaseType = systemSettingBaseType.BaseType;
            }

            object fetcher = unityContainer.Resolve(impInterface, overrides.ToArray());
            if (settings.Extenders != null && settings.Extenders.Length > 0)
            {
                IExtendable fetcherExtendable = fetcher as IExtendable;
                if (fetcherExtendable != null)
                {
                    Type fetcherType = fetcher.GetType();
                    while (fetcherType != null)
                    {
                        overrides.Add(new DependencyOverride(fetcherType, fetcher));
                        fetcherType = fetcherType.BaseType;
                    }

                    // Type.GetType is told to throw, so an extender name that cannot be loaded
                    // makes the whole resolution fail.
                    fetcherExtendable.Extenders = (settings.Extenders ?? new string[0])
                        .Select(custom => Type.GetType(custom, true))
                        .Select(type => unityContainer.Resolve(type, overrides.ToArray()))
                        .ToArray();
                }
            }

            return fetcher;
        }
    }
}

/*
 * Maps each supported interface type to a newly created concrete implementation, and returns null
 * for anything unmapped. Every mapped call builds a fresh instance. The instance methods adapt the
 * static lookup to IDependencyResolver, and the generic form casts the result for callers such as
 * the controllers and the picking processor.
 */
namespace DrateVex.Services {
    using System;
    using System.Collections.Generic;
    using System.Linq;


    using DrateVex.Common.Interfaces;
    using DrateVex.Common.Interfaces.Plugin;
    using DrateVex.Config;
    using DrateVex.Interface.Config;
    using DrateVex.Repository;
    using DrateVex.Serialisers;
    using DrateVex.Utility;
    
    public class Resolver: IDependencyResolver {
        public object GetService(Type serviceType) {
            return Resolve(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType) {
            // Multiple registrations are never offered, so this enumeration is always empty.
            return Enumerable.Empty<object>();
        }

        public static object Resolve(Type serviceType) {
            if(serviceType == typeof(IConsolidationTracking)) {
                return new ConsolidationStore();
            }

            if(serviceType == typeof(IOrderGrouping)) {
                return new GroupOrdersStore();
            }

            if(serviceType == typeof(IOrderLocking)) {
                return new OrderLockingStore();
            }
            if(serviceType == typeof(IGenerator)) {
                return new GeneratorStore();
            }

            if (serviceType == typeof (ITransaction)) {
                return new TransactionStore();
            }

            // The serialiser and deserialiser interfaces both map to SqliteDataSerialiser, and
            // each call returns its own instance.
            if (serviceType == typeof(IDataSerialiser)) {
                return new SqliteDataSerialiser();
            }

            if (serviceType == typeof(IDataDeserialiser))
            {
                return new SqliteDataSerialiser();
            }


            if (serviceType == typeof(ICompression)) {
                return new Zipper();
            }

            if(serviceType == typeof(IDevices)) {
                return new DeviceDataStore();
            }

            if(serviceType == typeof(ILocations)) {
                return new LocationDataStore();
            }

            if(serviceType == typeof(IOperators)) {
                return new OperatorDataStore();
            }


            if(serviceType == typeof(IAppInfo)) {
                return new AppInfoImpl();
            }


            return null;
        }

       

        public static T Resolve<T>() {
            object res = Resolve(typeof(T));
            // A null from the lookup becomes default(T), which is null for the interface types
            // mapped here. The cast on a non-null result relies on the mapping returning a T.
            if(res == null)
                return default(T);
            return (T)res;
        }
    }
}

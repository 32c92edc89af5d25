/*
 * Keeps one shared registry of native modules, keyed by each module's Name, and fills it the first
 * time a module is looked up or a web IPC message arrives. GetModule<T> scans the registered
 * modules for one whose runtime type is exactly T. OnWebIPCMessage routes a message to the module
 * named in its "module" field. Dispose tells every module that the instance is going away and then
 * empties the map. Because isInit stays true after that, later lookups do not re-register the
 * modules and find nothing.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CalneVan.Module.Base
{
    public class NativeModuleManager
    {
        private NativeModuleManager()
        {
        }

        private ConcurrentDictionary<string, BaseNativeModule> nativeModuleMap = new ConcurrentDictionary<string, BaseNativeModule>();

        private bool isInit = false;

        public static NativeModuleManager GetInstance()
        {
            return NativeModuleThis;
        }

        /// <summary>
        /// Double-checked locking: the first check skips the lock once registration has finished.
        /// The second check, made inside the lock, stops a thread that waited on the lock from
        /// adding the modules again.
        /// </summary>
        private void InitBaseNativeModule()
        {
            if (isInit)
            {
                return;
            }
            lock (this)
            {
                if (isInit)
                {
                    return;
                }
                this.AddNativeModule(new RDPControllerManagerModule());
                this.AddNativeModule(new LoginModule());
                this.AddNativeModule(new DialogModule()); 
                this.AddNativeModule(new NotificationModule());
                this.AddNativeModule(new TimeModule());
                this.AddNativeModule(new VpsManagerModule());
                // This is set only after every module is added, so a thread that sees true also
                // sees a full map.
                isInit = true;
            }
        }

        /// <summary>
        /// If two modules share a Name, the first one added stays and the later one is ignored.
        /// </summary>
        private void AddNativeModule(BaseNativeModule nativeModule)
        {
            if (!nativeModuleMap.ContainsKey(nativeModule.Name))
            {
                nativeModuleMap.TryAdd(nativeModule.Name, nativeModule);
            }
        }

        /// <summary>
        /// Created once, when the type is initialized, so GetInstance and the static members all
        /// use this same instance.
        /// </summary>
        static NativeModuleManager NativeModuleThis = new NativeModuleManager();

        public static T GetModule<T>() where T : BaseNativeModule
        {
            NativeModuleManager.NativeModuleThis.InitBaseNativeModule();
            foreach (BaseNativeModule nativeModule in NativeModuleManager.NativeModuleThis.nativeModuleMap.Values)
            {
                // An exact type match, so a subclass of T is not returned. If nothing matches, the
                // result is null.
                if (typeof(T) == nativeModule.GetType())
                {
                    return (T)nativeModule;
                }
            }
            return default;
        }

        public static void Dispose()
        {
            foreach (BaseNativeModule nativeModule in NativeModuleManager.NativeModuleThis.nativeModuleMap.Values)
            {
                nativeModule.OnReactInstanceDispose();
            }
            NativeModuleManager.NativeModuleThis.nativeModuleMap.Clear();
        }

        public bool OnWebIPCMessage(JObject msgInfo, Action<int, JToken> callBack)
        {
            InitBaseNativeModule();
            // If msgInfo is null or has no "module" field, module is null, and
            // ConcurrentDictionary.TryGetValue throws on a null key.
            string module = msgInfo?.Value<string>("module");
            if (nativeModuleMap.TryGetValue(module, out var nativeModule))
            {
                return nativeModule.HandWebIPCMessage(msgInfo, callBack);
            }
            return false;
        }
    }
}

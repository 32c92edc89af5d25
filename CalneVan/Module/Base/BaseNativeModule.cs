/*
 * Lets subclasses expose methods marked with NativeMethodAttribute to IPC messages, and push
 * events back through ClientPipeChannel. The constructor scans the runtime type once and indexes
 * each marked method under "Name.N", where N leaves out a trailing IPromise parameter.
 * HandWebIPCMessage rebuilds that key from a message's action and args, converts each JSON arg to
 * its parameter type and invokes the method. It reports through the callback with 0 on success or
 * 1 with a code/message array on failure. Methods taking an IPromise answer for themselves through
 * a DecoratorPromise that wraps the same callback.
 */
using CalneVan.Util;
using CalneVan.Utils.Helpers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CalneVan.Module.Base
{
    public class BaseNativeModule
    {
        public static readonly string TAG = "BaseNativeModule";

        public static readonly ConcurrentDictionary<string, int> BrowserIdMap = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Sent as the module name on every emitted message; it defaults to the runtime class name,
        /// so LoginModule reports "LoginModule" unless a subclass overrides it.
        /// </summary>
        public virtual string Name => GetType().Name;

        /// <summary>
        /// All three maps share keys of the form "Name.N"; for example, GetCurrentTime(IPromise) is
        /// stored as "GetCurrentTime.0".
        /// </summary>
        private readonly Dictionary<string, MethodInfo> methodInfoMap = new Dictionary<string, MethodInfo>();

        private readonly Dictionary<string, ParameterInfo[]> parameterInfoMap = new Dictionary<string, ParameterInfo[]>();

        private readonly Dictionary<string, bool> funcPromiseMap = new Dictionary<string, bool>();
        public BaseNativeModule()
        {
            try
            {
                // GetMethods with no arguments returns only public methods, so a marked non-public
                // method is never registered.
                foreach (MethodInfo method in GetType().GetMethods())
                {
                    if (method.GetCustomAttributes(typeof(NativeMethodAttribute), false)?.Length > 0)
                    {
                        var parameters = method.GetParameters();
                        bool hasPromise = false;
                        int length = parameters.Length;
                        // Only an IPromise in the last position counts as the promise and is left
                        // out of the count, so Foo(string, IPromise) is stored as "Foo.1".
                        if (length > 0 && parameters[parameters.Length - 1].ParameterType == typeof(IPromise))
                        {
                            length--;
                            hasPromise = true;
                        }
                        string key = string.Format("{0}.{1}", method.Name, length);
                        // Add throws on a second overload with the same name and counted arity;
                        // the catch below logs it, and the methods after it in the loop are not
                        // registered.
                        methodInfoMap.Add(key, method);
                        parameterInfoMap.Add(key, parameters);
                        funcPromiseMap[key] = hasPromise;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Exception("BaseNativeModule", "BaseNativeModule", e.Message);
            }
        }

        /// <summary>
        /// With no args, an empty JObject is sent; the JObject and JArray overloads pass args
        /// through as given.
        /// </summary>
        public void Emit(string action, string vpsid)
        {
            SendMessageToAllClient(action, vpsid, new JObject());
        }

        public void Emit(string action, string vpsid, JObject args = null)
        {
            SendMessageToAllClient(action, vpsid, args);
        }

        public void Emit(string action, string vpsid, JArray args = null)
        {
            SendMessageToAllClient(action, vpsid, args);
        }

        public void Emit(string action, string vpsId, string data)
        {
            SendMessageToAllClient(action, vpsId, data);
        }

        public virtual void OnReactInstanceDispose()
        {
        }

        /// <summary>
        /// Each private sender builds a response tagged with the action, this module's Name and the
        /// vpsId, then sends it.
        /// </summary>
        private void SendMessageToAllClient(string action, string vpsId, JObject args = null)
        {
            ClientPipeChannel.BuildResponseMessage(action, this.Name, args, vpsId).Send();
        }

        private void SendMessageToAllClient(string action, string vpsId, JArray args = null)
        {
            ClientPipeChannel.BuildResponseMessage(action, this.Name, args, vpsId).Send();
        }

        private void SendMessageToAllClient(string action, string vpsId, string data = null)
        {
            ClientPipeChannel.BuildResponseMessage(action, this.Name, data, vpsId).Send();
        }

        /// <summary>
        /// Returns false only when no method matches the action and argument count, e.g.
        /// {action:"LoginFail", args:["v1"]} looks for "LoginFail.1"; true means a method matched
        /// and any error has already gone through callBack.
        /// </summary>
        public bool HandWebIPCMessage(JObject msgInfo, Action<int, JToken> callBack)
        {
            // A null msgInfo gives a null action and no args, so the lookup key becomes ".0".
            string action = msgInfo?.Value<string>("action");
            JArray args = msgInfo?.Value<JArray>("args");
            string vpsId = msgInfo?.Value<string>("vpsId");
            int argsLength = args == null ? 0 : args.Count();

            string functionKey = string.Format("{0}.{1}", action, argsLength);
            if (methodInfoMap.ContainsKey(functionKey))
            {
                try
                {
                    var method = methodInfoMap[functionKey];
                    var parameters = parameterInfoMap[functionKey];
                    bool hasPromise = funcPromiseMap[functionKey];
                    int parametersLength = parameters.Length;
                    if (hasPromise)
                    {
                        parametersLength--;
                    }
                    if (argsLength != parametersLength)
                    {
                        this.Reject(callBack, "参数长度不一致", "-1");
                    }
                    else
                    {
                        // Sized to the full parameter list so the promise stays in the last slot,
                        // after the converted JSON args.
                        var realParameterValues = new object[parameters.Length];
                        if (hasPromise)
                        {
                            // Built with duplicate "0", so this promise's Duplicate is 0.
                            realParameterValues[parameters.Length - 1] = new DecoratorPromise(vpsId, "0", callBack, this);
                        }

                        if (argsLength > 0)
                        {
                            var i = 0;
                            foreach (var jToken in args)
                            {
                                // ToObject throws on a value that can't convert to the parameter
                                // type, and the catch below turns that into a rejection.
                                realParameterValues[i] = jToken.ToObject(parameters[i].ParameterType);
                                i++;
                            }
                        }
                        LogHelper.Warn(TAG, action, vpsId + ":" + argsLength);
                        // An exception thrown by the method arrives wrapped in
                        // TargetInvocationException, and e.ToString() in the catch includes the
                        // inner exception's text.
                        method.Invoke(this, realParameterValues);
                        // Without a promise, success is reported at once with code 0 and no value;
                        // with one, the method must resolve or reject it itself.
                        if (!hasPromise)
                        {
                            callBack.Invoke(0, null);
                        }
                    }
                }
                catch (Exception e)
                {
                    this.Reject(callBack, e.ToString(), "-1");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A non-null value is converted with JToken.FromObject, a null value is sent as null, and
        /// code is passed through unchanged.
        /// </summary>
        private void Resolve(Action<int, JToken> callBack, object value, int code)
        {
            callBack.Invoke(code, (value != null ? JToken.FromObject(value) : null));
        }

        /// <summary>
        /// Failures always use status 1 and wrap one object in an array, e.g.
        /// [{"code":"-1","message":"..."}].
        /// </summary>
        private void Reject(Action<int, JToken> callBack, string message, string code = "-1")
        {
            JArray jArray = new JArray();
            jArray.Add(new JObject
                {
                    {"code", code },
                    {"message", message }
                });
            callBack.Invoke(1, jArray);
        }

        /// <summary>
        /// Gives a native method the IPC callback so it can answer later; every call routes back to
        /// the owning module's Resolve or Reject.
        /// </summary>
        private class DecoratorPromise : IPromise
        {
            public string VpsId { get; }

            public int Duplicate { get; }

            private readonly Action<int, JToken> callBack;

            private readonly BaseNativeModule module;

            public DecoratorPromise(string vpsId, string duplicate, Action<int, JToken> callBack, BaseNativeModule module)
            {
                this.callBack = callBack;
                this.module = module;
                this.VpsId = vpsId;
                // A non-numeric duplicate leaves Duplicate at 0.
                if (int.TryParse(duplicate, out var value))
                {
                    Duplicate = value;
                }
            }

            public void Reject(string code, string message)
            {
                this.module.Reject(this.callBack, message, code);
            }

            public void Reject(string code, Exception exception)
            {
                this.module.Reject(this.callBack, exception?.Message, code);
            }

            public void Reject(Exception exception)
            {
                // A null exception gives a null message, and this overload uses the default code
                // "-1".
                this.module.Reject(this.callBack, exception?.Message);
            }

            public void Resolve(int code, object value)
            {
                module.Resolve(this.callBack, value, code);
            }
        }
    }
}

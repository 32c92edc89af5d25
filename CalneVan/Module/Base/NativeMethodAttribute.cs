/*
 * Marks public methods that BaseNativeModule registers for IPC dispatch.
 */
using System;

namespace CalneVan.Module.Base
{
    internal class NativeMethodAttribute : Attribute
    {
        public NativeMethodAttribute()
        {
        }
    }
}

/*
 * Exposes Type.IsValueType through an extension-method call.
 */
using System;

public static class ReflectExt {
    public static bool IsValueType(this Type type)
    {
        return type.IsValueType;
    }
}

/*
 * Delegate types for cloning a value, creating one, and producing a name from a list.
 */
using System.Collections.Generic;

namespace Mitosis {
public static partial class Core {
    public delegate T  CloneFunction<T>(T target);
    public delegate T FactoryFunction<T>();

    public delegate string UniqueNamingFunction<T>(List<T> list);
}
}

/*
 * Contract for a component that reports the base class Type it registers under.
 */
using System;

public interface IRegisteredComponent
{
    Type GetRegisteredComponentBaseClassType();
}

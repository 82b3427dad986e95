/*
 * Extension method that converts any enum value to an int through its hash code.
 */
using System;

namespace HOPE5000.Data;

public static class ExtendEnum
{
    public static int ToInt(this Enum e)
    {
        return e.GetHashCode();
    }
}

/*
 * Marker attribute for classes, with no members or logic.
 */
using System;

namespace Velledex.DeltaVMobile
{
    [AttributeUsage(AttributeTargets.Class)]
    public class LockPotraitOrientationAttribute : Attribute
    {
    }
}

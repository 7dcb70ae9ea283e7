/*
 * Declares one method returning the current DateTime behind a substitutable interface.
 */
using System;

namespace Velledex.DeltaVMobile.Infrastructure.Caching
{
    public interface IDateTimeWrapper
    {
        DateTime Now();
    }
}

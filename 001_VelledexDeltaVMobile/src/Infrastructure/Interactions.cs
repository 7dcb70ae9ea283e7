/*
 * Process-wide ReactiveUI interaction through which HttpClientService asks handlers how to recover
 * from an exception.
 */
using System;
using ReactiveUI;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public static class Interactions
    {
        public static readonly Interaction<Exception, ErrorRecoveryOption> Errors = new Interaction<Exception, ErrorRecoveryOption>(null);
    }
}

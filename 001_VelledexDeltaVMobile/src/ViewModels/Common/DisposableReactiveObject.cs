/*
 * Gives ReactiveUI objects the standard dispose pattern: the _disposed flag makes repeat calls
 * no-ops in this base, and subclasses release their own resources before calling it.
 */
using System;
using System.Reactive;
using System.Runtime.CompilerServices;
using Velledex.DeltaVMobile.Extensions;
using ReactiveUI;

namespace Velledex.DeltaVMobile.ViewModels.Common
{
	public class DisposableReactiveObject : ReactiveObject, IDisposable
	{
		bool _disposed;
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			_disposed = true;
		}
	}
}

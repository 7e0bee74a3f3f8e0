/*
 * Component whose Dispose also calls a supplied callback after base disposal, passing along
 * whether disposal came from Dispose or a finalizer.
 */
using System;
using System.ComponentModel;

namespace PellaLor.Common.Windows.Controls
{
    public sealed class ComponentDisposer : Component
    {
        readonly Action<Boolean> _dispose;

        public ComponentDisposer(Action<Boolean> disposeCallback)
        {
            this._dispose = disposeCallback;
        }

        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);
            _dispose.Invoke(disposing);
        }
    }
}

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Tests
{
    /// <summary>
    /// A failed Debug.Assert in the libraries throws instead of ending the test process.
    /// </summary>
    static class AssertListener
    {
        class ThrowingListener : TraceListener
        {
            public override void Fail(string message, string detailMessage) { throw new InvalidOperationException("Assert: " + message); }
            public override void Write(string message) { }
            public override void WriteLine(string message) { }
        }

        [ModuleInitializer]
        internal static void Install()
        {
            Trace.Listeners.Clear();
            Trace.Listeners.Add(new ThrowingListener());
        }
    }
}

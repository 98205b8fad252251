/*
 * Tests the COM call wrapper. A COM failure is retried up to the given count, with a delay between
 * attempts, and once the retries run out the fallback delegate supplies the result. An
 * InvalidOperationException goes straight to the fallback, a false precondition skips the call,
 * and the async form retries in the same way.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CalvoDor2.Core.Helpers;
using Calvodor2.Logging.Model;
using Xunit;

namespace CalvoDor2.Tests.Core
{
    public class ComSafeExecutorTests
    {
        [Fact]
        public void BusyHostIsRetriedUntilTheCallSucceeds()
        {
            int calls = 0;
            // A maximum of 2 retries allows three attempts: attempts 1 and 2 throw the COM error
            // and attempt 3 returns 42.
            var result = ComSafeExecutor.Execute(
                () => { if (++calls < 3) throw new COMException("busy", unchecked((int)0x80010001)); return 42; },
                () => -1, "test", PptMode.Edit, CpModule.Others, 2, 1, null);

            Assert.Equal(42, result);
            Assert.Equal(3, calls);
        }

        [Fact]
        public void FallbackIsReturnedWhenRetriesRunOutOrTheErrorIsNotCom()
        {
            int comCalls = 0, otherCalls = 0;

            // InvalidComObjectException counts as a COM failure too: with one retry the call runs
            // twice, and then the fallback value comes back instead of the exception.
            var afterRetries = ComSafeExecutor.Execute(() => { comCalls++; throw new InvalidComObjectException(); return "x"; },
                () => "fallback", "test", PptMode.Edit, CpModule.Others, maxRetries: 1, retryDelay: 1, precondition: () => true);
            // A shouldRetry that returns true does not get this non-COM exception retried: the
            // call runs once, then the fallback runs.
            var otherError = ComSafeExecutor.Execute(() => { otherCalls++; throw new InvalidOperationException(); return "x"; },
                () => "fallback", "test", maxRetries: 3, shouldRetry: () => true);

            Assert.Equal("fallback", afterRetries);
            Assert.Equal(2, comCalls);
            Assert.Equal("fallback", otherError);
            Assert.Equal(1, otherCalls);
        }

        [Fact]
        public void FailedPreconditionSkipsTheCall()
        {
            bool called = false, fellBack = false;

            ComSafeExecutor.Execute(() => { called = true; }, () => { fellBack = true; }, "test", PptMode.Edit, CpModule.Others, condition: () => false);

            Assert.False(called);
            Assert.True(fellBack);
        }

        [Fact]
        public async Task AsyncCallIsRetriedWithoutBlocking()
        {
            int calls = 0;
            // With retries set to 1, the first attempt throws after yielding and the second
            // attempt returns.
            var result = await ComSafeExecutor.ExecuteAsync(
                async () => { await Task.Yield(); if (++calls < 2) throw new COMException(); return "done"; },
                () => null, "test", PptMode.SlideShow, CpModule.Others, retries: 1, delayMs: 1);

            Assert.Equal("done", result);
        }
    }
}

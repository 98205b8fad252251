/*
 * Every public overload only reorders its arguments or fills in defaults and then forwards to Run
 * (synchronous, blocking delay) or RunAsync (awaited, cancellable delay). Void overloads adapt
 * their Action and fallback through ToFunc, so both paths share one generic loop. Inside the loop
 * the precondition is evaluated first, then the call is made; a COM exception loops back for
 * another attempt, and any other outcome ends the loop with the action's result or the fallback.
 * Nothing is shared between calls, so concurrent callers do not affect each other.
 */
using Calvodor2.Logging;
using Calvodor2.Logging.Model;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace CalvoDor2.Core.Helpers
{
    /// <summary>
    /// Runs a call into the host (PowerPoint, WebView2) that may fail because the COM object is
    /// busy or gone. When a precondition is given and does not hold, the call is not made and the
    /// fallback is returned. A COM error is retried after a delay, up to the retry count (so
    /// retries 1 means at most two attempts); when retries run out, or on any other error, the
    /// error is logged and the fallback's value is returned. A null fallback gives default(T).
    ///
    /// There is one implementation (Run/RunAsync). The public overloads only carry the parameter
    /// names the callers use; overloads whose parameter types would otherwise coincide differ in
    /// the order of their parameters or take int? (null meaning the default), so that every call
    /// form binds to exactly one of them.
    /// </summary>
    public static class ComSafeExecutor
    {
        /// <summary>
        /// With 2 retries a failing COM call is tried three times. At 100 ms between tries, that
        /// adds about 200 ms of waiting before the fallback.
        /// </summary>
        public const int DefaultRetries = 2;
        public const int DefaultDelayMs = 100;

        /// <summary>
        /// The general form: every tuning argument is optional, so Execute(action, fallback,
        /// "name") retries twice at 100 ms with no precondition.
        /// </summary>
        public static T Execute<T>(Func<T> action, Func<T> fallback, string operationName, PptMode pptMode = PptMode.Unknown, CpModule cpModule = CpModule.Unknown, int maxRetries = DefaultRetries, int delayMilliseconds = DefaultDelayMs, Func<bool> additionalCheck = null)
            => Run(action, fallback, operationName, pptMode, cpModule, maxRetries, delayMilliseconds, additionalCheck);

        public static void Execute(Action action, Action fallback, string operationName, PptMode pptMode = PptMode.Unknown, CpModule cpModule = CpModule.Unknown, int maxRetries = DefaultRetries, int delayMilliseconds = DefaultDelayMs, Func<bool> additionalCheck = null)
            => Run(ToFunc(action), ToFunc(fallback), operationName, pptMode, cpModule, maxRetries, delayMilliseconds, additionalCheck);

        /// <summary>
        /// Despite its name, shouldRetry is passed as the precondition. It is checked before each
        /// attempt and does not decide whether a failure is retried.
        /// </summary>
        public static T Execute<T>(Func<T> action, Func<T> fallback, string operationName, int maxRetries, Func<bool> shouldRetry)
            => Run(action, fallback, operationName, PptMode.Unknown, CpModule.Unknown, maxRetries, DefaultDelayMs, shouldRetry);

        public static void Execute(Action action, Action fallback, string operationName, int maxRetries, Func<bool> shouldRetry)
            => Run(ToFunc(action), ToFunc(fallback), operationName, PptMode.Unknown, CpModule.Unknown, maxRetries, DefaultDelayMs, shouldRetry);

        public static T Execute<T>(Func<T> action, Func<T> fallback, string operationName, Func<bool> condition)
            => Run(action, fallback, operationName, PptMode.Unknown, CpModule.Unknown, DefaultRetries, DefaultDelayMs, condition);

        public static void Execute(Action action, Action fallback, string operationName, Func<bool> condition)
            => Run(ToFunc(action), ToFunc(fallback), operationName, PptMode.Unknown, CpModule.Unknown, DefaultRetries, DefaultDelayMs, condition);

        public static T Execute<T>(Func<T> action, Func<T> fallback, string operationName, PptMode mode, CpModule module, Func<bool> condition)
            => Run(action, fallback, operationName, mode, module, DefaultRetries, DefaultDelayMs, condition);

        public static void Execute(Action action, Action fallback, string operationName, PptMode mode, CpModule module, Func<bool> condition)
            => Run(ToFunc(action), ToFunc(fallback), operationName, mode, module, DefaultRetries, DefaultDelayMs, condition);

        /// <summary>
        /// safetyLevel is the number of retries, lockTimeoutMs the delay between them.
        /// </summary>
        public static T Execute<T>(Func<T> action, Func<T> fallback, string operationName, PptMode mode, CpModule module, Func<bool> preCondition, int safetyLevel, int lockTimeoutMs)
            => Run(action, fallback, operationName, mode, module, safetyLevel, lockTimeoutMs, preCondition);

        public static void Execute(Action action, Action fallback, string operationName, PptMode mode, CpModule module, Func<bool> preCondition, int safetyLevel, int lockTimeoutMs)
            => Run(ToFunc(action), ToFunc(fallback), operationName, mode, module, safetyLevel, lockTimeoutMs, preCondition);

        /// <summary>
        /// The delay comes after the precondition here, unlike the safetyLevel/lockTimeoutMs form,
        /// where both ints come after it.
        /// </summary>
        public static T Execute<T>(Func<T> action, Func<T> fallback, string operationName, PptMode mode, CpModule module, int maxRetries, Func<bool> precondition, int retryDelay)
            => Run(action, fallback, operationName, mode, module, maxRetries, retryDelay, precondition);

        /// <summary>
        /// A null count or delay falls back to DefaultRetries or DefaultDelayMs, so (null, 500)
        /// keeps two retries at 500 ms.
        /// </summary>
        public static T Execute<T>(Func<T> action, Func<T> fallback, string operationName, PptMode mode, CpModule module, int? maxRetries, int? delayMs, Func<bool> shouldExecute = null)
            => Run(action, fallback, operationName, mode, module, maxRetries ?? DefaultRetries, delayMs ?? DefaultDelayMs, shouldExecute);

        public static void Execute(Action action, Action fallback, string operationName, PptMode mode, CpModule module, int? maxRetries, int? delayMs, Func<bool> shouldExecute = null)
            => Run(ToFunc(action), ToFunc(fallback), operationName, mode, module, maxRetries ?? DefaultRetries, delayMs ?? DefaultDelayMs, shouldExecute);

        /// <summary>
        /// Only the retry count is nullable here; the delay is taken as given.
        /// </summary>
        public static void Execute(Action action, Action fallback, string operationName, PptMode mode, CpModule module, int? retries, int delayMs, Func<bool> shouldExecute = null)
            => Run(ToFunc(action), ToFunc(fallback), operationName, mode, module, retries ?? DefaultRetries, delayMs, shouldExecute);

        public static T Execute<T>(Func<T> action, Func<T> fallback, string operationName, PptMode mode, CpModule module, int RecoveryAttempts, int? RecoveryDelayMs, Func<bool> ValidateBeforeCall)
            => Run(action, fallback, operationName, mode, module, RecoveryAttempts, RecoveryDelayMs ?? DefaultDelayMs, ValidateBeforeCall);

        public static T Execute<T>(Func<T> action, Func<T> fallback, string operationName, PptMode mode, CpModule module, Func<bool> additionalValidityCheck, int? retryCount, int? delayMs)
            => Run(action, fallback, operationName, mode, module, retryCount ?? DefaultRetries, delayMs ?? DefaultDelayMs, additionalValidityCheck);

        public static T Execute<T>(Func<T> action, Func<T> fallback, string operationName, PptMode mode, CpModule module, Func<bool> isWindowValid, int retryCount, int? delayMs)
            => Run(action, fallback, operationName, mode, module, retryCount, delayMs ?? DefaultDelayMs, isWindowValid);

        /// <summary>
        /// Module comes before mode in this form. onRetryFailed is an ordinary fallback: it also
        /// runs when the precondition fails or on a non-COM error, not only after the retries run
        /// out.
        /// </summary>
        public static T Execute<T>(Func<T> action, Func<T> onRetryFailed, string featureName, CpModule module, PptMode mode, int maxRetries, int delayMs, Func<bool> shouldContinue = null)
            => Run(action, onRetryFailed, featureName, mode, module, maxRetries, delayMs, shouldContinue);

        public static void Execute(Action action, Action onRetryFailed, string featureName, CpModule module, PptMode mode, int maxRetries, int delayMs, Func<bool> shouldContinue = null)
            => Run(ToFunc(action), ToFunc(onRetryFailed), featureName, mode, module, maxRetries, delayMs, shouldContinue);

        public static T Execute<T>(Func<T> operation, Func<T> defaultValue, string comName, CpModule module, PptMode context, int? maxRetryAttempts, int? retryDelayMilliseconds, Func<bool> validationStrategy = null)
            => Run(operation, defaultValue, comName, context, module, maxRetryAttempts ?? DefaultRetries, retryDelayMilliseconds ?? DefaultDelayMs, validationStrategy);

        public static void Execute(Action operation, Action defaultValue, string comName, CpModule module, PptMode context, int? maxRetryAttempts, int? retryDelayMilliseconds, Func<bool> validationStrategy = null)
            => Run(ToFunc(operation), ToFunc(defaultValue), comName, context, module, maxRetryAttempts ?? DefaultRetries, retryDelayMilliseconds ?? DefaultDelayMs, validationStrategy);

        /// <summary>
        /// The context object's ToString becomes the operation name used in log lines; a null
        /// context gives a null name.
        /// </summary>
        public static T Execute<T>(Func<T> operation, Func<T> fallback, object context, int maxRetries = DefaultRetries, int retryDelayMs = DefaultDelayMs, Func<bool> validation = null)
            => Run(operation, fallback, context?.ToString(), PptMode.Unknown, CpModule.Unknown, maxRetries, retryDelayMs, validation);

        public static T Execute<T>(Func<T> action, Func<T> fallback, string context, int maxRetries, int delayMs, Func<bool> preCondition)
            => Run(action, fallback, context, PptMode.Unknown, CpModule.Unknown, maxRetries, delayMs, preCondition);

        /// <summary>
        /// A synchronous host call made from async code: the delay between attempts does not block
        /// the thread, and the token cancels the wait.
        /// </summary>
        public static Task<T> ExecuteAsync<T>(Func<T> action, Func<T> fallback, string operationName, PptMode mode, CpModule module, int RecoveryAttempts, int RecoveryDelayMs, Func<bool> ValidateBeforeCall, CancellationToken cancellationToken = default)
            => RunAsync(() => Task.FromResult(action()), fallback, operationName, mode, module, RecoveryAttempts, RecoveryDelayMs, ValidateBeforeCall, cancellationToken);

        /// <summary>
        /// For work that is itself asynchronous; the returned task is awaited inside the retry
        /// loop.
        /// </summary>
        public static Task<T> ExecuteAsync<T>(Func<Task<T>> action, Func<T> fallback, string operationName, PptMode mode, CpModule module, int retries = DefaultRetries, int delayMs = DefaultDelayMs, Func<bool> shouldExecute = null)
            => RunAsync(action, fallback, operationName, mode, module, retries, delayMs, shouldExecute, CancellationToken.None);

        /// <summary>
        /// The action is wrapped to return a dummy true, and the fallback through ToFunc returns
        /// false. The bool is never seen, because the result is exposed only as a plain Task.
        /// </summary>
        public static Task ExecuteAsync(Func<Task> action, Action fallback, string operationName, PptMode mode, CpModule module, int retries = DefaultRetries, int delayMs = DefaultDelayMs, Func<bool> shouldExecute = null)
            => RunAsync(async () => { await action(); return true; }, ToFunc(fallback), operationName, mode, module, retries, delayMs, shouldExecute, CancellationToken.None);

        private static T Run<T>(Func<T> action, Func<T> fallback, string operationName, PptMode mode, CpModule module, int maxRetries, int delayMs, Func<bool> precondition)
        {
            // attempt counts from 0, so attempt + 1 is the number of tries made so far. The loop
            // only ends through a return.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    // The precondition is re-evaluated before every retry as well. If the target
                    // disappears during the delay, the remaining tries are skipped and the
                    // fallback is returned.
                    if (precondition != null && !precondition())
                    {
                        LogService.LogDebug($"[ComSafe] {operationName}: precondition not met, call skipped");
                        // A skipped call is logged only at debug level and is not treated as an
                        // error.
                        return Fallback(fallback);
                    }
                    return action();
                }
                catch (Exception ex) when (IsComError(ex) && attempt < maxRetries)
                {
                    // The filter admits a COM error only while attempt < maxRetries. With
                    // maxRetries 2, failures on attempts 0 and 1 come here, and a failure on
                    // attempt 2 goes to the general catch. A negative count never retries.
                    LogService.LogDebug($"[ComSafe] {operationName}: attempt {attempt + 1} failed ({ex.Message}), retrying");
                    if (delayMs > 0)
                    {
                        // Thread.Sleep blocks the calling thread for the whole delay. A delay of
                        // zero or less retries at once.
                        Thread.Sleep(delayMs);
                    }
                }
                catch (Exception ex)
                {
                    // Reached for a non-COM error on any attempt, or for a COM error on the last
                    // allowed attempt. With the defaults the message reads "failed after 3
                    // attempt(s)".
                    LogService.LogError($"[ComSafe] {operationName} failed after {attempt + 1} attempt(s)", ex, operationName, mode, module);
                    return Fallback(fallback);
                }
            }
        }

        /// <summary>
        /// Same loop as Run, but the action returns a task and the wait between tries is
        /// non-blocking.
        /// </summary>
        private static async Task<T> RunAsync<T>(Func<Task<T>> action, Func<T> fallback, string operationName, PptMode mode, CpModule module, int maxRetries, int delayMs, Func<bool> precondition, CancellationToken cancellationToken)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    if (precondition != null && !precondition())
                    {
                        LogService.LogDebug($"[ComSafe] {operationName}: precondition not met, call skipped");
                        return Fallback(fallback);
                    }
                    // Awaiting inside the try means a faulted task is caught by the same filters
                    // as an exception thrown synchronously by action.
                    return await action();
                }
                catch (Exception ex) when (IsComError(ex) && attempt < maxRetries)
                {
                    // This catch only logs. The wait happens after the try, on the next step of
                    // the loop.
                    LogService.LogDebug($"[ComSafe] {operationName}: attempt {attempt + 1} failed ({ex.Message}), retrying");
                }
                catch (Exception ex)
                {
                    LogService.LogError($"[ComSafe] {operationName} failed after {attempt + 1} attempt(s)", ex, operationName, mode, module);
                    return Fallback(fallback);
                }

                // Only the retry path reaches this point, since every other branch returns.
                if (delayMs > 0)
                {
                    // A cancelled token makes Task.Delay throw outside the try. Cancellation
                    // therefore reaches the caller as an exception instead of turning into the
                    // fallback.
                    await Task.Delay(delayMs, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Errors worth another attempt: the object is busy (call rejected) or was released.
        /// </summary>
        private static bool IsComError(Exception ex)
        {
            // Every COMException counts, whatever its HRESULT, together with the exception raised
            // when a COM wrapper has been separated from its object.
            return ex is COMException || ex is InvalidComObjectException;
        }

        private static T Fallback<T>(Func<T> fallback)
        {
            // A null fallback yields default(T): null for reference types, 0 or false for value
            // types. From the final catch, an exception thrown by the fallback itself reaches the
            // caller.
            return fallback == null ? default(T) : fallback();
        }

        private static Func<bool> ToFunc(Action action)
        {
            if (action == null)
            {
                // Returning null instead of a no-op lambda lets Fallback produce default without
                // invoking anything.
                return null;
            }
            // Running the Action inside Run means its exceptions get the same retry and logging
            // treatment. The false is a placeholder the void overloads discard.
            return () => { action(); return false; };
        }
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using Polly.RateLimit;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

/// <summary>
/// Rate limiter (wrapper for Polly)
/// </summary>
public class RateLimiter(TimeSpan limit)
{
    /// <summary>
    /// Allows one execution per limit interval; a call arriving sooner is rejected with
    /// RateLimitRejectedException rather than queued.
    /// </summary>
    private readonly AsyncRateLimitPolicy _rateLimitPolicy = Policy.RateLimitAsync(1, limit);
    private readonly TimeSpan _limit = limit;

    /// <summary>
    /// Execute request with rate limiting and infinite rate limit exception retry
    /// </summary>
    /// <param name="request">The request to execute - with a <see cref="CancellationToken"/> input parameter and no return value.</param>
    /// <param name="cancellationToken"></param>
    /// <param name="onRetry">An optional <see cref="Action"/> delegate invoked on a rate limit retry</param>
    /// <returns>A wrapped <see cref="Task"/> instance.</returns>
    public async Task RateLimitAsync(Func<CancellationToken, Task> request, CancellationToken cancellationToken, Action onRetry = null)
    {
        // Only rate-limit rejections are retried, without end, waiting one full limit interval
        // each time; any other exception from the request goes straight to the caller.
        var retryPolicy = Policy
            .Handle<RateLimitRejectedException>()
            .WaitAndRetryForeverAsync(
                retryAttempt => _limit, // This is to handle the rate limiter failing, but in practice we will not hit limiter more than once
                (exception, timeSpan) =>
                {
                    onRetry?.Invoke();
                });

        // Retry wraps the rate limiter, so each retry attempt goes through the limiter again
        // instead of bypassing it.
        await retryPolicy.ExecuteAsync(async cancellationToken => 
        {
            await _rateLimitPolicy
                .ExecuteAsync(async cancellationToken => await request(cancellationToken).ConfigureAwait(false), cancellationToken).ConfigureAwait(false);
        }, cancellationToken).ConfigureAwait(false);
    }
    
    /// <summary>
    /// Execute request with rate limiting and infinite rate limit exception retry
    /// </summary>
    /// <param name="request">The request to execute - with a <see cref="CancellationToken"/> input parameter and that returns a <see cref="Task"/>.</param>
    /// <param name="cancellationToken"></param>
    /// <param name="onRetry">An optional <see cref="Action"/> delegate invoked on a rate limit retry</param>
    /// <typeparam name="T"></typeparam>
    /// <returns>A wrapped <see cref="Task"/> instance.</returns>
    public async Task<T> RateLimitAsync<T>(Func<CancellationToken, Task<T>> request, CancellationToken cancellationToken, Action onRetry = null)
    {
        // Same retry behaviour as the non-generic overload, returning the request's result.
        var retryPolicy = Policy
            .Handle<RateLimitRejectedException>()
            .WaitAndRetryForeverAsync(
                retryAttempt => _limit, // This is to handle the rate limiter failing, but in practice we will not hit limiter more than once
                (exception, timeSpan) =>
                {
                    onRetry?.Invoke();
                });

        return await retryPolicy.ExecuteAsync(async cancellationToken => await _rateLimitPolicy
            .ExecuteAsync(async cancellationToken => await request(cancellationToken).ConfigureAwait(false), cancellationToken).ConfigureAwait(false), cancellationToken).ConfigureAwait(false);
    }
    
    /// <summary>
    /// Execute request with rate limiting and infinite rate limit exception retry
    /// </summary>
    /// <param name="request">The request to execute - with no input parameter or return value.</param>
    /// <param name="onRetry">An optional <see cref="Action"/> delegate invoked on a rate limit retry</param>
    /// <returns>A wrapped <see cref="Task"/> instance.</returns>
    public async Task RateLimitAsync(Func<Task> request, Action onRetry = null)
    {
        // This overload takes no cancellation token, so its endless retry loop cannot be cancelled
        // from outside.
        var retryPolicy = Policy
            .Handle<RateLimitRejectedException>()
            .WaitAndRetryForeverAsync(
                retryAttempt => _limit, // This is to handle the rate limiter failing, but in practice we will not hit limiter more than once
                (exception, timeSpan) =>
                {
                    onRetry?.Invoke();
                });

        await retryPolicy.ExecuteAsync(async () => await _rateLimitPolicy
            .ExecuteAsync(async () => await request().ConfigureAwait(false)).ConfigureAwait(false));
    }
    
    /// <summary>
    /// Execute request with rate limiting and infinite rate limit exception retry
    /// </summary>
    /// <param name="request">The request to execute - with no input parameter and that returns a <see cref="Task"/>.</param>
    /// <param name="onRetry">An optional <see cref="Action"/> delegate invoked on a rate limit retry</param>
    /// <typeparam name="T"></typeparam>
    /// <returns>A wrapped <see cref="Task"/> instance.</returns>
    public async Task<T> RateLimitAsync<T>(Func<Task<T>> request, Action onRetry = null)
    {
        // Same as the overload above but returns the request's result; also cannot be cancelled.
        var retryPolicy = Policy
            .Handle<RateLimitRejectedException>()
            .WaitAndRetryForeverAsync(
                retryAttempt => _limit, // This is to handle the rate limiter failing, but in practice we will not hit limiter more than once
                (exception, timeSpan) =>
                {
                    onRetry?.Invoke();
                });

        return await retryPolicy.ExecuteAsync(async () => await _rateLimitPolicy
            .ExecuteAsync(async () => await request().ConfigureAwait(false)).ConfigureAwait(false)).ConfigureAwait(false);
    }
}

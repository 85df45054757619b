using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client
{
    /// <summary>
    /// Wraps a best-effort query whose failure can be ignored; construction goes only through the
    /// factories.
    /// </summary>
    public class FaultableQueryResult<TValue>
    {
        private FaultableQueryResult() { }

        public bool IsSuccess => Result.IsSuccess;

        /// <summary>
        /// Null on success, so callers can check the error text alone.
        /// </summary>
        public string? Error => Result.IsFailure ? Result.Error : null;

        public Result Result { get; private init; }

        // Mirroring Maybe makes no sense here.
        // - "null" is useful for queries to the Registration service but not with this class.
        // - HasValue/HasNoValue are missing because the result can be ignored.
        //   The query is treated as "best effort" by design.
        // Should ensure in the implementation that value is not null.
        public Maybe<TValue> Value { get; private init; }

        public static FaultableQueryResult<TValue> Success(Maybe<TValue> value)
        {
            var result = new FaultableQueryResult<TValue>
            {
                Result = Result.Success(),
                Value = value
            };

            return result;
        }

        /// <summary>
        /// A success that simply found nothing, distinct from a failure.
        /// </summary>
        public static FaultableQueryResult<TValue> SuccessNoValue() =>
            Success(Maybe.None);

        public static FaultableQueryResult<TValue> Failure(string error)
        {
            // Failures must carry a readable message; empty or whitespace text throws.
            Guard.Against.NullOrWhiteSpace(error);

            var result = new FaultableQueryResult<TValue>
            {
                Result = Result.Failure(error),
                Value = Maybe.None
            };

            return result;
        }

        /// <summary>
        /// A failed Result maps to None, so Value never throws for failures.
        /// </summary>
        public static FaultableQueryResult<TValue> FromResult(Result<TValue> value)
        {
            var result = new FaultableQueryResult<TValue>
            {
                Result = value,
                Value = value.IsSuccess ? value.Value : Maybe.None
            };

            return result;
        }
    }
}

namespace Pridavex.Core.Infrastructure;

using System.Net;

/// <summary>
/// residual api response wrapper.
/// </summary>
/// <typeparam name="TResult">Successful request result type.</typeparam>
/// <typeparam name="TFailResult">Unsuccessful query result type.</typeparam>
public class ResponseWrapper<TResult, TFailResult> : IResponseWrapper
{
    /// <summary>
    /// Http code.
    /// </summary>
    public HttpStatusCode StatusCode { get; set; }

    /// <summary>
    /// Whether the request was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Whether the request was unsuccessful.
    /// </summary>
    public bool Fail => !this.Success;

    /// <summary>
    /// Successful request result.
    /// </summary>
    public TResult? Result { get; set; }

    /// <summary>
    /// Unsuccessful request result.
    /// </summary>
    public TFailResult? FailResult { get; set; }

    /// <summary>
    /// Установка не успешного результата.
    /// </summary>
    /// <param name="failResult">Результат.</param>
    public void SetFailed(TFailResult failResult)
    {
        // Any failure reported through this method is recorded as 500, whatever the real cause.
        this.FailResult = failResult;
        this.Success = false;
        this.StatusCode = HttpStatusCode.InternalServerError;
    }

    /// <summary>
    /// Установка результата.
    /// </summary>
    /// <param name="result">Результат.</param>
    public void SetSuccess(TResult result)
    {
        // Success always records 200, which TaskHelper treats as not needing a retry.
        this.Result = result;
        this.Success = true;
        this.StatusCode = HttpStatusCode.OK;
    }
}

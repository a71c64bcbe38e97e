/*
 * Queries the plan system over HTTP with a health probe and a fetch of pending production tasks.
 * Both use relative paths resolved against the HttpClient's base address. NormalizeBaseAddress
 * ends that base with a slash, so the paths append to its last segment instead of replacing it.
 */
using System.Net.Http.Json;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// 客户计划系统 WebAPI 客户端，查询健康状态与待执行任务
/// </summary>
public sealed class WebApiPlanClient : IPlanApiClient
{
    private readonly HttpClient _httpClient;

    public WebApiPlanClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public static Uri NormalizeBaseAddress(string address)
    {
        if (string.IsNullOrWhiteSpace(address))
        {
            throw new InvalidOperationException("计划系统地址不能为空。");
        }

        if (!Uri.TryCreate(address.Trim().TrimEnd('/') + "/", UriKind.Absolute, out var uri) ||
            (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            throw new InvalidOperationException("计划系统地址必须是有效的 HTTP 或 HTTPS 地址：" + address);
        }

        return uri;
    }

    public async Task<bool> CheckHealthAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            using var response = await _httpClient.GetAsync("health", cancellationToken);
            return response.IsSuccessStatusCode;
        }
        catch (HttpRequestException)
        {
            return false;
        }
    }

    public async Task<IReadOnlyList<ProductionTask>> GetPendingTasksAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // A JSON null body and a network failure both give an empty list, so callers cannot
            // tell either from no pending tasks. Malformed JSON is not caught.
            return await _httpClient.GetFromJsonAsync<List<ProductionTask>>("plans/pending", cancellationToken)
                   ?? [];
        }
        catch (HttpRequestException)
        {
            return [];
        }
    }
}

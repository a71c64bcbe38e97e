/*
 * Checks the HTTP client for the plan service. An in-process message handler records each request
 * URI and returns a set response. The client reads pending tasks from JSON, reports health from
 * the status code, and answers unhealthy with an empty list when the request throws. Base
 * addresses that are not http are refused.
 */
using System.Net;
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Infrastructure;

namespace Dravavik.Supervisor.Tests;

public sealed class WebApiPlanClientTests
{
    /// <summary>
    /// The base address goes through NormalizeBaseAddress, and the expected request URI shows that
    /// pending tasks are fetched under its /api path.
    /// </summary>
    private static WebApiPlanClient Client(Func<HttpRequestMessage, HttpResponseMessage> answer, List<Uri>? requests = null) =>
        new(new HttpClient(new LocalHandler(answer, requests ?? [])) { BaseAddress = WebApiPlanClient.NormalizeBaseAddress("http://127.0.0.1/api") });

    [Fact]
    public async Task Lists_the_pending_tasks_under_the_base_path()
    {
        var requests = new List<Uri>();
        var client = Client(_ => new HttpResponseMessage(HttpStatusCode.OK)
        {
            Content = new StringContent("""[{"taskId":"PO-1","productCode":"NK-14","trayQrCode":"TRAY-1","recipe":"R1","quantity":30,"completed":3,"currentStep":"视觉","lastResult":1}]""",
                System.Text.Encoding.UTF8, "application/json")
        }, requests);

        var tasks = await client.GetPendingTasksAsync();

        // The JSON fields map by name to the task's members, and lastResult 1 maps to
        // TestResult.Pass.
        Assert.Equal(new ProductionTask("PO-1", "NK-14", "TRAY-1", "R1", 30, 3, "视觉", TestResult.Pass), Assert.Single(tasks));
        Assert.Equal("http://127.0.0.1/api/plans/pending", Assert.Single(requests).ToString());
    }

    [Fact]
    public async Task Health_follows_the_status_code_and_an_unreachable_system_is_unhealthy_with_no_tasks()
    {
        Assert.True(await Client(_ => new HttpResponseMessage(HttpStatusCode.OK)).CheckHealthAsync());
        Assert.False(await Client(_ => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)).CheckHealthAsync());
        // A throwing handler acts like an unreachable service, and neither call lets the exception
        // out.
        var unreachable = Client(_ => throw new HttpRequestException("refused"));
        Assert.False(await unreachable.CheckHealthAsync());
        Assert.Empty(await unreachable.GetPendingTasksAsync());
    }

    [Theory]
    [InlineData("")]
    [InlineData("ftp://127.0.0.1/api")]
    [InlineData("127.0.0.1/api")]
    public void Refuses_a_base_address_that_is_not_http(string address) =>
        Assert.Throws<InvalidOperationException>(() => WebApiPlanClient.NormalizeBaseAddress(address));

    private sealed class LocalHandler(Func<HttpRequestMessage, HttpResponseMessage> answer, List<Uri> requests) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // HttpClient has set an absolute request URI before the handler runs, which the
            // null-forgiving operator relies on.
            requests.Add(request.RequestUri!);
            return Task.FromResult(answer(request));
        }
    }
}

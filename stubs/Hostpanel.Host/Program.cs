// Stands in for the hosting panel: the plugin's settings from the command line (key=value), a console
// logger on standard error, the panel's transport and an in-memory store for the run, then one call a
// line of standard input, each answered by one line of JSON on standard output.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Hostpanel.Host;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.NameAm.Application;

var configuration = new ConfigurationBuilder().AddCommandLine(args).Build();
using var loggers = LoggerFactory.Create(logging =>
    logging.AddConsole(console => console.LogToStandardErrorThreshold = LogLevel.Trace));
var plugin = new NameAmRegistrarPlugin(
    configuration, loggers.CreateLogger<NameAmRegistrarPlugin>(), new LoopbackTransport(), new MemoryPluginStore());

var json = new JsonSerializerOptions(JsonSerializerDefaults.Web)
{
    Converters = { new JsonStringEnumConverter() },
    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
};
while (Console.In.ReadLine() is { } line)
{
    if (string.IsNullOrWhiteSpace(line))
    {
        continue;
    }

    var request = JsonNode.Parse(line)!.AsObject();
    var call = (string)request["call"]!;
    JsonObject answer;
    try
    {
        var method = typeof(NameAmRegistrarPlugin).GetMethod(call)
            ?? throw new InvalidOperationException($"The plugin has no call {call}.");
        var parameters = method.GetParameters();
        object?[] arguments = parameters.Length == 2
            ? [request["context"].Deserialize(parameters[0].ParameterType, json), CancellationToken.None]
            : [CancellationToken.None];
        var task = (Task)method.Invoke(plugin, arguments)!;
        await task;
        var result = task.GetType().GetProperty("Result")!.GetValue(task);
        answer = new JsonObject { ["call"] = call, ["result"] = JsonSerializer.SerializeToNode(result, json) };
    }
    catch (Exception ex)
    {
        answer = new JsonObject { ["call"] = call, ["error"] = ex.GetType().Name, ["message"] = ex.Message };
    }

    Console.WriteLine(answer.ToJsonString(json));
}

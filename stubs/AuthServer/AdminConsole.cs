// Stand-in sign-in server: admin commands read from standard input, one per line.
using Newtonsoft.Json;

namespace Pridavex.AuthServer;

/// <summary>
/// account &lt;user&gt; [issuer], request &lt;accountHash&gt;, softtoken, answers, devices, help, quit.
/// End of input leaves the server running.
/// </summary>
internal sealed class AdminConsole
{
    private readonly AuthServerState state;
    private readonly TextWriter output;

    public AdminConsole(AuthServerState state, TextWriter output)
    {
        this.state = state;
        this.output = output;
    }

    public static void PrintHelp(TextWriter output)
    {
        output.WriteLine("Commands: account <user> [issuer] | request <accountHash> | softtoken | answers | devices | help | quit");
    }

    public void Run(TextReader input, TaskCompletionSource quit)
    {
        string line;
        while ((line = input.ReadLine()) != null)
        {
            var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (words.Length == 0)
            {
                continue;
            }

            var argument = words.Length > 1 ? words[1] : null;
            switch (words[0].ToLowerInvariant())
            {
                case "account" when argument != null:
                    var parts = argument.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    state.CreateAccount(parts[0], parts.Length > 1 ? parts[1] : AdminRoutes.DefaultIssuer);
                    break;
                case "request" when argument != null:
                    if (state.CreateRequest(argument) == null)
                    {
                        output.WriteLine($"No registered device for account {argument}.");
                    }

                    break;
                case "softtoken":
                    state.ProvisionSoftToken();
                    break;
                case "answers":
                    output.WriteLine(JsonConvert.SerializeObject(AdminRoutes.AnswersView(state), Formatting.Indented));
                    break;
                case "devices":
                    output.WriteLine(JsonConvert.SerializeObject(AdminRoutes.DevicesView(state), Formatting.Indented));
                    break;
                case "quit":
                    quit.TrySetResult();
                    return;
                default:
                    PrintHelp(output);
                    break;
            }
        }
    }
}

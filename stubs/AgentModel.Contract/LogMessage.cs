// Stand-in for AgentModel.Contract, the message contract that the library's caller hands in.
namespace AgentModel.Contract;

public record LogMessage(string Text);

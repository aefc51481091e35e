// Stand-in sign-in server: what became of a posted answer.
namespace Pridavex.AuthServer;

public enum AnswerOutcome
{
    Recorded,
    NotFound,
    Invalid
}

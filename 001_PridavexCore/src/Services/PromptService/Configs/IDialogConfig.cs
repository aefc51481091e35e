/*
 * Shared dialog configuration contract whose title and message may both be null.
 */
namespace Pridavex.Core.Services.PromptService.Configs
{
    public interface IDialogConfig
    {
        string? Title { get; set; }

        string? Message { get; set; }
    }
}

/*
 * Shows a toast described by a config and returns an IDisposable handle.
 */
using System;
using Pridavex.Core.Services.PromptService.Configs;

namespace Pridavex.Droid.Services.Prompt
{
    public interface IToastService {
        IDisposable Show(ToastConfig config);
    }
}

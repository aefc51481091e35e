/*
 * Shows one-time codes for an account in two modes chosen by its account type. For time-based
 * accounts, a one-shot timer is re-armed for the rest of the current period and each expiry
 * produces the next code. For the on-premises counter type, a code is made only on request, its
 * stored counter advances per code, and the timer only re-shows the get-password button.
 * TokenGenerationModel does the code math, formatting, storage and clipboard work, and CodeInfo
 * carries the account's code settings. The timer starts when the view appears and is released when
 * it disappears.
 */
using System.Windows.Input;
using Pridavex.Core.Entity;
using Pridavex.Core.Enums;
using Pridavex.Core.Helpers;
using Pridavex.Core.Infrastructure.Extensions;
using Pridavex.Core.Services;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.PromptService;
using MvvmCross.Commands;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace Pridavex.Core.ViewModels.TokenGeneration;

public class TokenGenerationModel : ITokenGenerationModel
{
    private readonly IClipboardService clipboardService;
    private readonly IOneTimePasswordProvider oneTimePasswordProvider;
    private readonly IStorageService storageService;
    private readonly ITOTPAlgorithmTimePeriodService timePeriodService;

    public TokenGenerationModel(IClipboardService clipboardService,
        IOneTimePasswordProvider oneTimePasswordProvider,
        IStorageService storageService,
        ITOTPAlgorithmTimePeriodService timePeriodService)
    {
        this.clipboardService = clipboardService;
        this.oneTimePasswordProvider = oneTimePasswordProvider;
        this.storageService = storageService;
        this.timePeriodService = timePeriodService;
    }

    public string GetNextCodeString(CodeInfo codeInfo)
    {
        if (codeInfo == null)
            return string.Empty;

        var code = oneTimePasswordProvider.GetCode(codeInfo.SecretKey, codeInfo.DigitsCount, codeInfo.TimePeriodInSec);
        var displayCode = GetFormattedCodeToDisplay(code, codeInfo.DigitsCount);
        return displayCode;
    }

    /// <summary>
    /// Left-pads short codes with zeros and puts a space in the middle, so "12345" with 6 digits
    /// becomes "012345" and then "012 345". Digit counts other than 6 or 8 give an empty string.
    /// </summary>
    private string GetFormattedCodeToDisplay(string code, int digitsCount)
    {
        string displayCode = "";
        if (digitsCount == 8)
        {
            if (code.Length != 8)
            {
                displayCode = code.PadLeft(8, '0');
                displayCode = displayCode.Insert(displayCode.Length / 2, " ");
            }
            else
            {
                displayCode = code.Insert(code.Length / 2, " ");
            }
        }
        else if (digitsCount == 6)
        {
            if (code.Length != 6)
            {
                displayCode = code.PadLeft(6, '0');
                displayCode = displayCode.Insert(displayCode.Length / 2, " ");
            }
            else
            {
                displayCode = code.Insert(code.Length / 2, " ");
            }
        }

        return displayCode;
    }

    public bool IsOnPremPasswordIssuer(AccountType accountType)
        => accountType == AccountType.AuthAnvilSoftToken;

    public string GetOnPremCode(CodeInfo codeInfo)
    {
        if (codeInfo == null)
            return string.Empty;

        // The Token record, which holds the counter, is stored as XML under the token id.
        var tokenBytes = storageService.Retrieve(codeInfo.TokenId);
        var token = ObjectSerializerHelper.XmlDeserializeFromBytes<Token>(tokenBytes);

        // Here the secret key is hex text turned into bytes, unlike the time-based path, which
        // passes the string.
        var seedByteArray = codeInfo.SecretKey.CastHexStringToByteArray();
        var code = oneTimePasswordProvider.GetCode(seedByteArray, codeInfo.DigitsCount, token.Counter);
        var displayCode = GetFormattedCodeToDisplay(code, codeInfo.DigitsCount);

        // The counter advances and is saved after the code is made from its old value, so each
        // call yields a new code and the next call resumes from storage.
        token.Counter++;
        var tokenBytesToStore = ObjectSerializerHelper.XmlSerializeToByte(token);
        storageService.Store(codeInfo.TokenId, tokenBytesToStore);

        return displayCode;
    }

    public void CopyToClipboard(string text)
        => clipboardService.CopyToClipboard(text);

    /// <summary>
    /// Returns elapsed seconds and remaining period duration
    /// </summary>
    public (int elapsedSeconds, TimeSpan duration) GetElapsedProgressInfo(int timePeriodInSec)
    {
        // Example with a 30 s period, 17 s in: elapsedSeconds is 17 and duration is 13 s, the wait
        // until the next period starts. Fractions of a second are cut from elapsedSeconds but kept
        // in duration.
        var elapsedTime = timePeriodService.GetElapsedTime(timePeriodInSec);
        var duration = TimeSpan.FromSeconds(timePeriodInSec).Subtract(elapsedTime);
        var elapsedSeconds = (int)elapsedTime.TotalSeconds;

        return (elapsedSeconds, duration);
    }
}

/// <summary>
/// Code settings of one account: the secret, how many digits to show, the period in seconds and the
/// storage id of its counter token.
/// </summary>
public class CodeInfo
{
    public CodeInfo(string secretKey, int digitsCount, int timePeriodInSec, string tokenId)
    {
        SecretKey = secretKey;
        DigitsCount = digitsCount;
        TimePeriodInSec = timePeriodInSec;
        TokenId = tokenId;
    }

    public CodeInfo() { }

    public string SecretKey { get; set; }

    public int DigitsCount { get; set; }

    public int TimePeriodInSec { get; set; }

    public string TokenId { get; set; }
}

public class TokenGenerationViewModel : BaseViewModel<TokenGenerationViewModel.TokenGeneratorParameter>
{
    private readonly IPromptService promptService;
    private string currentCode;
    private string tapActionString;
    private bool isTapped;
    private Timer timer;
    private readonly object timerLock = new object();
    private bool isGetPasswordButtonVisible;

    public string IssuerService { get; set; }

    public string ImageUrl { get; set; }

    public string UserName { get; set; }

    public int ExpirationTimeInSec { get; set; }

    public ITokenGenerationModel Model { get; }

    public ICommand CopyClickCommand { get; }

    public ICommand GetOnDemandButtonCommand { get; }

    public string GetPasswordButtonName { get; set; } = Resources.Lang.GetPassword;

    private CodeInfo codeInfo;
    private int progress;
    private TimeSpan duration;

    public TokenGenerationViewModel(IPromptService promptService, ITokenGenerationModel model)
    {
        this.promptService = promptService;
        DisplayTitle = Resources.Lang.Authenticator;
        CopyClickCommand = new MvxCommand(OnCopyClick);
        GetOnDemandButtonCommand = new MvxCommand(OnNextOnPremCode);
        Model = model;
    }

    public override Task Initialize()
    {
        // Parameter and its AccountModel are dereferenced without checks, here and in
        // IsOnPremProcess, so both must be set before navigation.
        codeInfo = Parameter.AccountModel.CodeInfo;

        var account = Parameter.AccountModel;
        ImageUrl = account.ImageName;
        UserName = account.UserName;
        IssuerService = account.ServiceName;
        ExpirationTimeInSec = codeInfo.TimePeriodInSec;

        TapActionString = Resources.Lang.TapToCopy;

        return base.Initialize();
    }

    public override void ViewAppeared()
    {
        base.ViewAppeared();
        StartTimer();
    }

    public override void ViewDisappeared()
    {
        base.ViewDisappeared();
        StopTimer();
    }

    /// <summary>
    /// A fresh one-shot timer is made on each appearance; with AutoReset false it fires once per
    /// arming, and RestartTimer re-arms it.
    /// </summary>
    private void StartTimer()
    {
        timer = new Timer();
        timer.AutoReset = false;

        // The assignment both shows the button for the on-premises type and picks the branch.
        if (IsGetPasswordButtonVisible = IsOnPremProcess)
        {
            timer.Elapsed += OnDemandTimerElapsed;
            // When a code already exists, as when the view reappears, only the progress and timer
            // resume, so no counter value is used up.
            if (string.IsNullOrEmpty(CurrentCode))
            {
                OnNextOnPremCode();
            }
            else
            {
                UpdateProgressState();
            }
        }
        else
        {
            timer.Elapsed += OnTimerElapsed;
            // Generating at once shows a code immediately and arms the first timer.
            OnNextCode();
        }
    }

    private void OnDemandTimerElapsed(object sender, ElapsedEventArgs e)
    {
        // On-demand mode makes no code on expiry; it only lets the user ask for the next one.
        IsGetPasswordButtonVisible = true;
    }

    private void OnTimerElapsed(object sender, ElapsedEventArgs e)
    {
        OnNextCode();
    }

    private void StopTimer()
    {
        // Under the lock, so a handler running on a pool thread cannot restart the timer while it
        // is released.
        lock (timerLock)
        {
            if (timer is not null)
            {
                timer.Elapsed -= OnTimerElapsed;
                timer.Elapsed -= OnDemandTimerElapsed;
                timer.Dispose();
                timer = null;
            }
        }
    }

    /// <summary>
    /// True only for the AuthAnvilSoftToken account type.
    /// </summary>
    public bool IsOnPremProcess
    {
        get => Model.IsOnPremPasswordIssuer(Parameter.AccountModel.AccountType);
    }

    public bool IsGetPasswordButtonVisible
    {
        get => isGetPasswordButtonVisible;
        set
        {
            SetProperty(ref isGetPasswordButtonVisible, value);
        }
    }

    public int Progress
    {
        get => progress;
        set
        {
            progress = value;
            RaisePropertyChanged(nameof(Progress));
        }
    }

    public TimeSpan Duration
    {
        get => duration;
        set
        {
            duration = value;
            RaisePropertyChanged(nameof(Duration));
        }
    }

    /// <summary>
    /// Runs from the timer's thread at each period end. Progress and the timer are reset first,
    /// then the new code replaces the old one and the copied state clears.
    /// </summary>
    public void OnNextCode()
    {
        IsTapped = false;
        UpdateProgressState();
        CurrentCode = Model.GetNextCodeString(codeInfo);
    }

    public void OnNextOnPremCode()
    {
        // The button stays hidden until OnDemandTimerElapsed shows it again at the end of the
        // current period.
        IsGetPasswordButtonVisible = false;
        IsTapped = false;
        UpdateProgressState();
        CurrentCode = Model.GetOnPremCode(codeInfo);
    }

    /// <summary>
    /// Re-arms the timer for the rest of the current period, so the next expiry falls on the next
    /// period boundary.
    /// </summary>
    private void UpdateProgressState()
    {
        var elapsedProgressInfo = Model.GetElapsedProgressInfo(codeInfo.TimePeriodInSec);
        Progress = elapsedProgressInfo.elapsedSeconds;
        Duration = elapsedProgressInfo.duration;
        RestartTimer(Duration);
    }

    private void RestartTimer(TimeSpan duration)
    {
        lock (timerLock)
        {
            // Nothing to restart once the view has disappeared and StopTimer released the timer.
            if (timer is null)
                return;

            // Setting Interval and then calling Start arms the one-shot timer to fire when the
            // period ends.
            timer.Interval = duration.TotalMilliseconds;
            timer.Start();
        }
    }

    public bool IsTapped
    {
        get => isTapped;
        set
        {
            SetProperty(ref isTapped, value);
            // The copy hint switches between the copied text and tap-to-copy along with the tapped
            // flag.
            TapActionString = isTapped ? Resources.Lang.CopiedToClipboard : Resources.Lang.TapToCopy;
        }
    }

    public string TapActionString
    {
        get => tapActionString;
        set
        {
            SetProperty(ref tapActionString, value);
        }
    }

    public string CurrentCode
    {
        get => currentCode;
        set
        {
            currentCode = value;
            RaisePropertyChanged(nameof(CurrentCode));
        }
    }

    public void OnCopyClick()
    {
        var codeText = CurrentCode;
        // Nothing is copied or announced while no code is shown.
        if (string.IsNullOrEmpty(codeText))
            return;

        IsTapped = true;
        Model.CopyToClipboard(codeText);
        promptService.ShowToast(Resources.Lang.CopiedToClipboard);
    }

    public class TokenGeneratorParameter
    {
        public AccountModel AccountModel { get; set; }
    }
}

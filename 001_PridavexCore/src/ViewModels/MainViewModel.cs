/*
 * Drives the main account list: it turns the token service's tokens into list items, keeps the
 * bound Source in step with as few changes as it can, saves drag reorder positions, switches edit
 * mode, deletes accounts from three stores and opens an OTP screen once a shim has checked the
 * key. Adding an account goes to the QR scan screen, waits for this view to appear again,
 * registers the device, then waits on a push and a delayed backup lookup, whichever finishes
 * first. IsLoading keeps RefreshNotifications from running twice at once. The static firstAppear
 * flag and BasePushService.PushProcessingState are shared beyond a single instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pridavex.Core.Entity.DB;
using Pridavex.Core.Enums;
using Pridavex.Core.Helpers;
using Pridavex.Core.Infrastructure.Extensions;
using Pridavex.Core.Infrastructure.Helpers;
using Pridavex.Core.Services;
using Pridavex.Core.Services.Cryptography;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.ViewModels.EditAccount;
using Pridavex.Core.ViewModels.Main;
using Pridavex.Core.ViewModels.TokenGeneration;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Pridavex.Core.Diagnostics;

namespace Pridavex.Core.ViewModels
{
    public class MainViewModel : BaseViewModel, IItemTouchActionsListener
	{
        private static readonly ILogger Log = CoreLoggerFactory.Default.CreateLogger<MainViewModel>();
        /// <summary>
        /// Static, so location tracking in ViewAppeared starts on the first appearance of any
        /// MainViewModel in the process, not once per instance.
        /// </summary>
        private static bool firstAppear = true;
        /// <summary>
        /// Upper bound in milliseconds for the push-or-backup wait after registration: 45_000 is 45
        /// seconds, passed to TaskHelper.WithTimeout.
        /// </summary>
        private const int PushAwaitingMsTimeout = 45_000;

        private readonly ISoftTokenDbService softTokenDbService;

        private readonly IHomeRealmDbService homeRealmDbService;

        public readonly Services.PromptService.IPromptService PromptService;

        private readonly IStorageService storageService;

        private readonly ITokenService tokenService;

        private readonly IPushService pushService;
        private readonly ILocationService locationService;
        private readonly INotificationsPermission notificationsPermission;
        /// <summary>
        /// Backing list for Source; UpdateItemsIfNeeded either replaces all of it or patches a
        /// single element.
        /// </summary>
        private MvxObservableCollection<MainListItem> source;
        private bool isEditModeEnabled;

        private bool isReorderEnabled;
        private bool isLoading;
        /// <summary>
        /// One shim per view model, so the id of the last item whose key failed is kept across
        /// clicks on this screen.
        /// </summary>
        private readonly TwoTriesOtpSafetyShim otpShim;

        public MainViewModel(
            ISoftTokenDbService softTokenDbService,
            IHomeRealmDbService homeRealmDbService,
            Services.PromptService.IPromptService promptService,
            IStorageService storageService,
            ITokenService tokenService,
            IPushService pushService,
            ILocationService locationService,
            INotificationsPermission notificationsPermission)
        {
            this.softTokenDbService = softTokenDbService;
            this.homeRealmDbService = homeRealmDbService;
            PromptService = promptService;
            this.storageService = storageService;
            this.tokenService = tokenService;
            this.pushService = pushService;
            this.locationService = locationService;
            this.notificationsPermission = notificationsPermission;

            DisplayTitle = Resources.Lang.Authenticator;
            ItemClickCommand = new MvxAsyncCommand<MainListItem>(OnClickAsync);
            ItemDeleteCommand = new MvxAsyncCommand<MainListItem>(OnDeleteAsync);
            ItemEditCommand = new MvxAsyncCommand<MainListItem>(OnEditAsync);

            AddToListCommand = new MvxAsyncCommand(OnAddToList);
            ToggleEditModeCommand = new MvxCommand(OnToggleMode);
            RefreshCommand = new MvxAsyncCommand(RefreshNotifications);
            otpShim = new TwoTriesOtpSafetyShim();

            this.source = new MvxObservableCollection<MainListItem>();
        }

        /// <summary>
        /// OnAddToList sets a fresh source before navigating and awaits its Task, so the add flow
        /// does not continue until this is completed.
        /// </summary>
        public TaskCompletionSource<bool> ViewAppearedCompletionSource { get; set; }

        /// <summary>
        /// Unlike the SetProperty-based properties, this setter raises the change notification even
        /// when the value is unchanged.
        /// </summary>
        public bool IsEditModeEnabled
        {
            get => isEditModeEnabled;
            set
            {
                isEditModeEnabled = value;
                RaisePropertyChanged(() => IsEditModeEnabled);
            }
        }

        public bool IsReorderEnabled
        {
            get => isReorderEnabled;
            set => SetProperty(ref isReorderEnabled, value);
        }

        public bool IsLoading
        {
            get => isLoading;
            set => SetProperty(ref isLoading, value);
        }
        public override Task<bool> OnBackPressed() => Task.FromResult(false);

        public MvxObservableCollection<MainListItem> Source
        {
            get => source;
            set => SetProperty(ref source, value);
        }

        public IMvxCommand ItemClickCommand { get; }
        public IMvxCommand ItemDeleteCommand { get; }
        public IMvxCommand ItemEditCommand { get; }

        public IMvxCommand AddToListCommand { get; }

        public IMvxCommand ToggleEditModeCommand { get; }
        public IMvxCommand RefreshCommand { get; }

        public override Task Initialize() => Task.FromResult(true);

		/// <summary>
		/// Returns at once if a refresh is already running; the flag is cleared in finally either
		/// way.
		/// </summary>
		public async Task RefreshNotifications()
		{
			if (IsLoading)
			{
				return;
			}

			IsLoading = true;
			try
			{
			// The lookup is given to RunWithDelay with a one-second delay and no cancellation; a
			// null result means nothing is pending.
			var pendingConfirmation = await TaskHelper.RunWithDelay(() => pushService.TryFindPendingRequestsAsync(CancellationToken.None), TimeSpan.FromSeconds(1), CancellationToken.None);

            if (pendingConfirmation != null)
            {
                await pushService.ProcessConfirmationRequest(pendingConfirmation);
            }
			}
			finally
			{
            // Reached also when the lookup or the processing throws, so later refreshes still run.
            IsLoading = false;
			}
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();

			if (firstAppear)
			{
				firstAppear = false;
				// Not awaited, so the list below refreshes without waiting on location tracking.
				TaskHelper.RunNotAwaited(locationService.TrackLocationAsync());
            }


            // Runs on every appearance, so changes made on other screens, such as an edit or a new
            // account, show up here.
            RefreshTokens();
        }

        /// <summary>
        /// Builds one item per token in the order GetTokens returns them; Id and TokenId both come
        /// from token.ID. A user name like "a%20b" becomes "a b". Reordering is enabled only with
        /// two or more tokens.
        /// </summary>
        public void RefreshTokens()
        {
			var items = new List<MainListItem>();

			var tokens = tokenService.GetTokens();
			IsReorderEnabled = tokens.Count > 1;

			// With no tokens, items stays empty, and UpdateItemsIfNeeded then clears any entries
			// left in Source.
			if (tokens.Any())
			{
				foreach (var token in tokens)
				{
					items.Add(new MainListItem()
					{
						Id = token.ID,
						UserName = token.UserName?.Replace("%20", " "),
                        ServiceName = token.Service,
                        ServiceDomain = token.HomeRealm,
						ImageName = token.Image,
						SecretKey = token.Key,
						TokenId = token.ID,
						DigitsCount = token.Digits,
						ExpirationTimeInSec = token.Time,
                        AccountType = token.AccountType,
					});
				}
			}

			// Applies the current edit-mode flag to the new items before the diff, so their
			// reorder handle visibility matches the screen.
			EnableEditMode(items, IsEditModeEnabled);

			UpdateItemsIfNeeded(items);
		}

		/// <summary>
		/// Moves by adjacent steps: from 1 to 3 gives Move(1,2) then Move(2,3), so the item ends at
		/// index 3 and the old items 2 and 3 shift up one. All positions are then saved, and true
		/// is always returned.
		/// </summary>
		public bool OnItemMove(int from, int to)
		{
			if (from < to)
			{
				for (var i = from; i < to; i++)
				{
                    Source.Move(i, i + 1);
                }
            }
			else
			{
				for (var i = from; i > to; i--)
				{
                    Source.Move(i, i - 1);
                }
			}

            UpdateTokenPositions();

            return true;
		}

        /// <summary>
        /// Compares with MainListItemEqualityComparer. A count mismatch replaces everything. With
        /// equal counts: no differences leaves Source alone, one difference replaces only that
        /// element, and two or more replace everything. Example: Source [A,B,C] and items [A,B2,C]
        /// sets Source[1] = B2.
        /// </summary>
        private void UpdateItemsIfNeeded(List<MainListItem> items)
        {
            bool needToReplace = false;

            // Case when both lists have different items or different number of items
            if (Source.Count != items.Count)
            {
                needToReplace = true;
            }
			else
			{
                int pos = -1;
                var equalityComparer = new MainListItemEqualityComparer();

                for (int i = 0; i < items.Count; i++)
				{
                    if (!equalityComparer.Equals(Source[i], items[i]))
                    {
						if (pos != -1)
						{
                            // It means that second item is different, therefore we need to replace whole collection
                            needToReplace = true;
							break;
						}
						else
						{
                            // It means that first item is different, but we need to check all other items.
                            pos = i;
                        }
                    }
                }

                if (!needToReplace && pos != -1)
				{
					// This part represents a case, when we changed some data of only one item and want to replace only it
                    Source[pos] = items[pos];
                    Source.Move(pos, pos);
                }
            }

            if (needToReplace)
            {
                Source.ReplaceWith(items);
            }
        }

        /// <summary>
        /// Loads every SoftToken row (null filter) and sets each row's position to its index in
        /// Source, matching on ID. Rows with no shown item keep their stored position. All rows are
        /// then written back at once.
        /// </summary>
        public void UpdateTokenPositions()
		{
			var listToUpdate = softTokenDbService.GetItems<SoftToken>(null);
			var itemsList = Source;

			foreach (var softToken in listToUpdate)
			{
				var item = itemsList.FirstOrDefault(x => x.Id == softToken.ID);

				if (item != null)
				{
					int position = itemsList.IndexOf(item);
					softToken.position = position;
				}
			}

			softTokenDbService.UpdateAll(listToUpdate);
        }

        /// <summary>
        /// Index overloads for the touch listener; position must be a valid index into Source.
        /// </summary>
        public void OnItemEdit(int position) => OnItemEdit(Source[position]);

        public void OnItemEdit(MainListItem item)
        {
			var parameter = new EditAccountViewModel.EditAccountParameter()
			{
				AccountModel = new AccountModel(item.TokenId, item.AccountType, item.UserName, item.ServiceName)
			};

            NavigationService.Navigate<EditAccountViewModel, EditAccountViewModel.EditAccountParameter>(parameter);
        }

		public void OnItemRemove(int position)
        {
			// The item is taken from Source before the dialog opens, and the removal is not
			// awaited.
			TaskHelper.RunNotAwaited(OnItemRemove(Source[position]));
        }

		/// <summary>
		/// On confirm, removes the item from Source, then deletes its id from storage, the soft
		/// token DB and the home realm DB in that order. It then recomputes IsReorderEnabled and
		/// re-applies edit mode, which also restores the handles.
		/// </summary>
		public async Task OnItemRemove(MainListItem item)
        {
            // Hides reorder handles while the confirm dialog is open; they are restored when it
            // closes.
            foreach (var token in Source)
            {
                token.IsReorderButtonVisible = false;
            }

			bool res = await PromptService.ShowConfirmDialogAsync(Resources.Lang.AreYouSureToDeleteToken, string.Empty, Resources.Lang.Yes, Resources.Lang.No);

            if (res)
            {
                Source.Remove(item);
                storageService.Delete(item.Id);
                softTokenDbService.Delete(item.Id);
                homeRealmDbService.Delete(item.Id);
                IsReorderEnabled = Source.Count > 1;
                EnableEditMode(Source, IsEditModeEnabled);
            }
			else
			{
                // On cancel, handles come back only if edit mode is still on.
                foreach (var token in Source)
                {
                    token.IsReorderButtonVisible = IsEditModeEnabled;
                }
            }
		}

		private void OnToggleMode()
        {
			bool isEnabled = !IsEditModeEnabled;
			EnableEditMode(Source, isEnabled);
		}

		/// <summary>
		/// Sets the flag first so each item reads the new value; callers pass either freshly built
		/// items or Source itself.
		/// </summary>
		private void EnableEditMode(in IEnumerable<MainListItem> source, bool enabled)
        {
            IsEditModeEnabled = enabled;

            foreach (MainListItem token in source)
            {
                token.IsReorderButtonVisible = IsEditModeEnabled;
            }
        }

		private async Task OnAddToList()
		{
            // Created before navigation so the scan screen's return completes this source and not
            // an older one.
            ViewAppearedCompletionSource = new TaskCompletionSource<bool>();

            // This same instance is read after the scan; if both Token and GcmInfoModel are still
            // null, the flow ends without any message.
            QRScanViewModel.ScanResultParameter result = new QRScanViewModel.ScanResultParameter(null, null);

            await NavigationService.Navigate<QRScanViewModel, QRScanViewModel.ScanResultParameter>(result).ConfigureAwait(false);

			// To ensure that QRScanViewModel will not be disposed before displaying
			await ViewAppearedCompletionSource.Task.ConfigureAwait(false);

			if (result.Token == null && result.GcmInfoModel == null)
			{
				return;
			}
            
			// The loading indicator covers registration and the whole wait, and is disposed when
			// the using block exits, including after a caught exception.
			using (PromptService.ShowDisposableLoading(Resources.Lang.ContactingService))
			{
				// Wait for a moment so the dialog can be opened
				await Task.Delay(200).ConfigureAwait(false);

                try
				{
					var serverResponse = await pushService.RegisterDevice(result.Token, result.GcmInfoModel).ConfigureAwait(false);

					if (serverResponse.Success)
					{
                        // Cancels only the backup lookup; the push awaiter is stopped separately
                        // through PushAwaiter.Cancel.
                        using var bcTokenSource = new CancellationTokenSource();
                        var bcToken = bcTokenSource.Token;

                        var pushAwaiterTask = PushAwaiter.WaitForPush();

						// This code executes TryFindPendingRequestsAsync call after 10 secs after push awaiting started and
						// waits for another result among mentioned two.
                        var backupChannelTask = TaskHelper.RunWithDelay(() => pushService.TryFindPendingRequestsAsync(bcToken), TimeSpan.FromSeconds(10), bcToken);

                        // The task that finishes first within PushAwaitingMsTimeout is returned
                        // and compared by reference below to decide which path won.
                        var taskCompleted = await TaskHelper.WithTimeout(Task.WhenAny(pushAwaiterTask, backupChannelTask), PushAwaitingMsTimeout).ConfigureAwait(false);

                        // All not completed backup finders will be canceled by PushAwaiter.Cancel() and cancellation token

                        // If backup request finder retrieved something quickly 
                        if (taskCompleted == backupChannelTask)
						{
                            PushAwaiter.Cancel();

							// The task has already finished, so this await only takes its result;
							// null means the lookup found no pending request.
							Auth? backupFoundRequest = await backupChannelTask;
                            if (backupFoundRequest is not null)
							{
                                // Execute same thing as a push notification
                                await pushService.ProcessConfirmationRequest(backupFoundRequest);
                            }
						}
						else
						{
							// If we finished awaiting by push response we need to cancel TryFindPendingRequestsAsync with CancellationTokenSource
							bcTokenSource.Cancel();
						}
					}
					else
					{
						// Registration was refused; the server's FailResult text is shown as is.
						PromptService.ShowAlertDialog(new Services.PromptService.Configs.AlertConfig(Resources.Lang.Error, serverResponse.FailResult));
					}
				}
				catch (TimeoutException ex)
				{
					// Each handler records an outcome in the shared PushProcessingState: timeout
					// gives Error and a toast, cancellation gives Cancelled, and anything else
					// gives Error with an alert. TaskCanceledException has to come before the
					// general catch.
					Services.BasePushService.PushProcessingState = Services.BasePushService.ProcessingState.Error;
					Log.LogError(ex, ex.Message);
                    PromptService.ShowToast(Resources.Lang.RegisteringIssueError);
				}
				catch (TaskCanceledException ex)
				{
					Services.BasePushService.PushProcessingState = Services.BasePushService.ProcessingState.Cancelled;
					Log.LogError(ex, ex.Message);
					PromptService.ShowToast(Resources.Lang.Cancel);
                }
				catch (Exception ex)
				{
					Services.BasePushService.PushProcessingState = Services.BasePushService.ProcessingState.Error;
                    Log.LogError(ex, ex.Message);
					PromptService.ShowAlertDialog(new Services.PromptService.Configs.AlertConfig(Resources.Lang.Error, Resources.Lang.ErrorContactAdministratorMessage));
				}
				finally
				{
					// Runs after every catch; the Error or Cancelled state set there is kept.
					if (Services.BasePushService.PushProcessingState == Services.BasePushService.ProcessingState.StartQrCodeProcessing)
						Services.BasePushService.PushProcessingState = Services.BasePushService.ProcessingState.Completed;
				}
			}
		}

		#region UnderCommand definitions



        /// <summary>
        /// Runs synchronously; navigation is started but not awaited.
        /// </summary>
        private Task OnEditAsync(MainListItem item)
        {
			OnItemEdit(item);
			return Task.CompletedTask;
		}

		private async Task OnDeleteAsync(MainListItem item)
		{	
			await OnItemRemove(item);
		}

        /// <summary>
        /// Clicks are ignored in edit mode, so a tap while reordering does not open the OTP screen.
        /// </summary>
        private async Task OnClickAsync(MainListItem item)
        {
            if (item is null || IsEditModeEnabled)
			{
				return;
			}

            await otpShim.InvokeSafelyAsync(item, OpenOtpScreen, ShowOtpError);
        }

        /// <summary>
        /// Passes the item's secret, digit count, period and id as CodeInfo for the generation
        /// screen.
        /// </summary>
        private async Task OpenOtpScreen(MainListItem item)
        {
            var parameter = new TokenGenerationViewModel.TokenGeneratorParameter()
            {
                AccountModel = new AccountModel(item.TokenId, item.AccountType, item.UserName, item.ServiceName)
                {
                    CodeInfo = new CodeInfo(item.SecretKey, item.DigitsCount, item.ExpirationTimeInSec, item.TokenId)
                }
            };

            await NavigationService.Navigate<TokenGenerationViewModel, TokenGenerationViewModel.TokenGeneratorParameter>(parameter);
        }

        private Task ShowOtpError(MainListItem item)
		{
			// The shim calls this only after a second failure in a row on the same item.
			PromptService.ShowToast($"Can't generate OTP for {item.UserName}.");
            return Task.CompletedTask;
        }
        #endregion UnderCommand definitions
    }

    /// <summary>
    /// Checks a key by building a OneTimePassword and discarding it. A first failure for an item
    /// only records its id. A second failure in a row for the same id calls onError and logs. Any
    /// success clears the record. Example: X fails, nothing shown; X fails again, error. X fails,
    /// then Y fails, so the record moves to Y and X starts over.
    /// </summary>
    internal class TwoTriesOtpSafetyShim
    {
        private static readonly ILogger Log = CoreLoggerFactory.Default.CreateLogger<TwoTriesOtpSafetyShim>();

        private string _lastInvalidItemId;

        public async Task InvokeSafelyAsync(MainListItem item, Func<MainListItem, Task> @delegate, Func<MainListItem, Task> onError)
        {
            if (item is null)
            {
                return;
            }

            try
            {
                // AuthAnvilSoftToken secrets are hex strings turned into bytes; other types pass
                // the secret string as is.
                if (item.AccountType == AccountType.AuthAnvilSoftToken)
                {
                    var bytes = item.SecretKey.CastHexStringToByteArray();
                    var period = item.ExpirationTimeInSec;
                    new OneTimePassword(bytes, item.DigitsCount, period);
                }
                else
                {
                    new OneTimePassword(item.SecretKey, item.DigitsCount, item.ExpirationTimeInSec);
                }

                _lastInvalidItemId = null;

                // Exceptions thrown by the delegate also reach the catch below and count as a
                // failure for this item.
                await (@delegate?.Invoke(item) ?? Task.CompletedTask);
            }
            catch (Exception ex)
            {
                if (item.Id == _lastInvalidItemId)
                {
                    await (onError?.Invoke(item) ?? Task.CompletedTask);
                    Log.LogError(ex, "OTP generation failure, item: {id}, type: {type}", item.Id, item.AccountType);
                }

                _lastInvalidItemId = item.Id;
            }
        }
    }
}

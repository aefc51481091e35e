/*
 * Android implementation of BasePushService. It supplies device details (OS release, model,
 * platform name and app version) and the check for confirmation requests missed by the push
 * channel. Dependencies are resolved from the MvvmCross container when it is built from a Context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Pridavex.Core.Interfaces.Cryptography;
using Pridavex.Core.Resources;
using Pridavex.Core.Services;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.PromptService;
using Pridavex.Core.ViewModels;
using Pridavex.Droid.Infrastructure;
using MvvmCross;

namespace Pridavex.Droid.Services
{
    public class PushService : BasePushService
    {
        private readonly Context context;
        private string version;

        /// <summary>
        /// Only this constructor sets context. Instances made through the other constructor report
        /// a null Version.
        /// </summary>
        public PushService(Context ctx, string environment) : this(environment,
            Mvx.IoCProvider.Resolve<ICryptographyService>(),
            Mvx.IoCProvider.Resolve<IStorageService>(),
            Mvx.IoCProvider.Resolve<IHomeRealmDbService>(),
            Mvx.IoCProvider.Resolve<IPromptService>())
        {
            context = ctx;
        }

        public PushService(string env,
            ICryptographyService cryptographyService,
            IStorageService storageService,
            IHomeRealmDbService homeRealmDbService,
            IPromptService promptService) : base(env, cryptographyService, storageService, homeRealmDbService, promptService)
        {
        }

        protected override string OperatingSystemVersion => global::Android.OS.Build.VERSION.Release;
        protected override string DeviceModel => global::Android.OS.Build.Model;
        protected override string Platform => "Android";

        /// <summary>
        /// Read lazily from the package manager and cached after the first non-blank value, so the
        /// lookup runs once per instance.
        /// </summary>
        protected override string Version
        {
            get
            {
                if (string.IsNullOrWhiteSpace(version) && context != null)
                {
#pragma warning disable XAOBS001
                    version = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
#pragma warning restore XAOBS001
                }

                return version;
            }
        }

        /// <summary>
        /// Checks the needed permissions first, then looks for a pending request. If one is found,
        /// all of the app's notifications are cleared and the request is processed behind a loading
        /// indicator. isCheckForPendingNeeded is passed as false because the pending lookup has
        /// just run.
        /// </summary>
        public override async Task CheckPendingConfirmationsFromBackupChannelAsync()
        {
            await CheckPushNotificationCrucialPermissionsAsync();

            var securityToken = await TryFindPendingRequestsAsync(CancellationToken.None);
            if (securityToken is not null)
            {
                NotificationManager.FromContext(Application.Context)?.CancelAll();
                using var loading = PromptService.ShowDisposableLoading(Lang.FetchingAccountInfo);
                await ProcessConfirmationRequest(securityToken, isCheckForPendingNeeded: false);
            }
        }
    }
}
